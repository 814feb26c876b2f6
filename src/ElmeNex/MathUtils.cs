using UnityEngine;

namespace ElmeNex
{
	public static class MathUtils
	{
		/// <summary>
		/// Maps a value linearly from one range to another, keeping the result inside the target
		/// range.
		/// </summary>
		public static float RemapClamped(float value, float fromMin, float fromMax, float toMin, float toMax)
		{
			return Mathf.Lerp(toMin, toMax, Mathf.InverseLerp(fromMin, fromMax, value));
		}
	}
}
