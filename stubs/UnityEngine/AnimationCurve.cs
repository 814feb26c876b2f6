// Stand-in for the Unity engine: AnimationCurve (cubic Hermite between keys, as Unity evaluates), Keyframe, WrapMode.
using System;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Only three of Unity's wrap modes are defined here; Unity also has Default, Once and Clamp.
	/// In Evaluate, any mode other than Loop or PingPong holds the end key's value.
	/// </summary>
	public enum WrapMode
	{
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	[Serializable]
	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_Keys;

		public AnimationCurve() : this(new Keyframe[0])
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;
		public Keyframe[] keys { get { return (Keyframe[])m_Keys.Clone(); } set { m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); } }
		public int length { get { return m_Keys.Length; } }

		public float Evaluate(float time)
		{
			Keyframe[] k = m_Keys;
			int n = k.Length;
			if (n == 0)
			{
				return 0f;
			}
			float first = k[0].time, span = k[n - 1].time - first;
			if (time < first || time > first + span)
			{
				WrapMode mode = time < first ? preWrapMode : postWrapMode;
				if (span <= 0f || (mode != WrapMode.Loop && mode != WrapMode.PingPong))
				{
					return time < first ? k[0].value : k[n - 1].value;
				}
				time = first + (mode == WrapMode.Loop ? Mathf.Repeat(time - first, span) : Mathf.PingPong(time - first, span));
			}
			int i = 0;
			while (i < n - 2 && k[i + 1].time <= time)
			{
				i++;
			}
			if (n == 1 || time >= k[n - 1].time)
			{
				return k[n - 1].value;
			}
			Keyframe a = k[i], b = k[i + 1];
			float dt = b.time - a.time, t = (time - a.time) / dt, m0 = a.outTangent * dt, m1 = b.inTangent * dt;
			if (float.IsInfinity(m0) || float.IsInfinity(m1))
			{
				return a.value;
			}
			float t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * m0 + (t3 - t2) * m1 + (3f * t2 - 2f * t3) * b.value;
		}

		public int AddKey(Keyframe key)
		{
			if (m_Keys.Any(k => k.time == key.time))
			{
				return -1;
			}
			keys = m_Keys.Append(key).ToArray();
			return Array.FindIndex(m_Keys, k => k.time == key.time);
		}

		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			int n = m_Keys.Length;
			if (i >= 0 && n > 1)
			{
				Keyframe k = m_Keys[i];
				float l = i > 0 ? (k.value - m_Keys[i - 1].value) / (k.time - m_Keys[i - 1].time) : 0f;
				float r = i < n - 1 ? (m_Keys[i + 1].value - k.value) / (m_Keys[i + 1].time - k.time) : 0f;
				k.inTangent = k.outTangent = i == 0 ? r : i == n - 1 ? l : 0.5f * (l + r);
				m_Keys[i] = k;
			}
			return i;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			float t = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}
	}
}
