using System;

/// <summary>
/// Frame rates that map to scores 0 and 1, and the run time in seconds (0 or less runs until
/// FinishBenchmark or the next level load).
/// </summary>
[Serializable]
public class BenchmarkPreset
{
	public float zeroFramerate;
	public float oneFramerate;
	public float duration;
}
