/*
 * Passes a target frame rate to the QualityBenchmark singleton, but only while limitFramerate
 * stays true.
 */
using UnityEngine;

public static class FramerateLimiter {
	private static bool limitFramerate = true;

	public static void SetTargetFramerate(int framerate)
	{
		if(limitFramerate)
		{
			Singleton<QualityBenchmark>.Instance.SetFramerateWhenPossible(framerate); 
		}	
	}
}
