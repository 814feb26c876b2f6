// Stand-in for the Unity engine: Random, a xorshift128 generator; deterministic after InitState.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A static xorshift128 generator: four static words hold its state, the static constructor
	/// seeds them from the tick count, and every draw goes through Next.
	/// </summary>
	public sealed class Random
	{
		static uint s0, s1, s2, s3;

		static Random()
		{
			InitState(Environment.TickCount);
		}

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
		}

		public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }
		public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive)
			{
				return (int)(minInclusive + Next() % ((long)maxExclusive - minInclusive));
			}
			return minInclusive > maxExclusive ? (int)(minInclusive - Next() % ((long)minInclusive - maxExclusive)) : minInclusive;
		}
	}
}
