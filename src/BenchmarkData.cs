using UnityEngine;

public class BenchmarkData
{
	public Coroutine coroutine;
	/// <summary>
	/// Latest remapped score, rewritten about once per second by the running coroutine; stays 0
	/// until then.
	/// </summary>
	public float score;

	public BenchmarkData(Coroutine coroutine)
	{
		this.coroutine = coroutine;
	}
}
