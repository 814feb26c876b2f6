using UnityEngine;

public static class MathUtils
{
	/// <summary>
	/// Maps a value linearly from one range to another, without clamping.
	/// </summary>
	public static float Remap(float value, float fromMin, float fromMax, float toMin, float toMax)
	{
		return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
	}

	public static Vector3 RemapVector(Vector3 value, Vector3 fromMin, Vector3 fromMax, Vector3 toMin, Vector3 toMax)
	{
		return new Vector3(Remap(value.x, fromMin.x, fromMax.x, toMin.x, toMax.x), Remap(value.y, fromMin.y, fromMax.y, toMin.y, toMax.y), Remap(value.z, fromMin.z, fromMax.z, toMin.z, toMax.z));
	}
}
