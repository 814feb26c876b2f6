using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.SceneManagement;

/// <summary>
/// Measures frame rate per benchmark id and stores the scores. When BufferScene loads, it picks a
/// quality level from them. It stops working after six benchmarks have been completed across
/// sessions.
/// </summary>
public class QualityBenchmark : Singleton<QualityBenchmark>, ITargetFrameRateDefiner
{
	private bool initialized;

	private Action<float> benchmarkCompleted;
	private List<float> benchmarkScores;
	private float lastScore;

	private Dictionary<string, BenchmarkData> currentBenchmarks;

	private int normalFramerate = 30;

	public QualityBenchmark()
	{
	}

	/// <summary>
	/// Gets a value indicating whether a benchmark is in progress.
	/// </summary>
	/// <value><c>true</c> if benchmark in progress; otherwise, <c>false</c>.</value>
	public bool BenchmarkInProgress
	{
		get
		{
			return currentBenchmarks.Count > 0;
		}
	}

	public void Init()
	{
		if (!initialized)
		{
			initialized = true;

			// Add a placeholder benchmark as first measurement, as it is discarded often
			benchmarkScores = new List<float>{-1};

			benchmarkCompleted += OnBenchmarkCompleted;
			currentBenchmarks = new Dictionary<string, BenchmarkData>();
		}
	}

	private void OnBenchmarkCompleted(float result)
	{
		benchmarkScores.Add(result);
		// Kept in PlayerPrefs so the six-benchmark limit counts across sessions.
		PlayerPrefs.SetInt("QualityBenchmarkCount", PlayerPrefs.GetInt("QualityBenchmarkCount", 0) + 1);
	}

	private void OnLevelWasLoaded(int level)
	{
		// Stop pending benchmarks
		if (initialized)
		{
			// Keys are copied first because FinishBenchmark removes entries from the dictionary.
			string[] benchmarks = currentBenchmarks.Keys.ToArray();
			for (int i = 0; i < benchmarks.Length; i++)
			{
				FinishBenchmark(benchmarks[i]);
			}

			currentBenchmarks.Clear();

			// Apply results when the buffer scene is loaded
			Scene currentScene = SceneManager.GetActiveScene();
			// Scores keep accumulating over levels and are only applied on BufferScene.
			if (currentScene.name != "BufferScene")
			{
				return;
			}

			// With only the placeholder in the list the average is exactly -1, so no quality
			// change is made.
			if (benchmarkScores.Average() != -1)
			{
				if (benchmarkScores[0] == -1)
				{
					benchmarkScores.RemoveAt(0);
				}

				float average = benchmarkScores.Average();
				float variance = benchmarkScores.Select(val => (val - average) * (val - average)).Sum();
				// Population deviation: e.g. scores 0.4 and 0.6 give average 0.5, sum 0.02, sd
				// 0.1, keep band 0.3..0.7.
				float sd = Mathf.Sqrt(variance / benchmarkScores.Count);

				IEnumerable<float> filteredValues = benchmarkScores.Where(value => (value >= (average - (sd * 2f))) && (value <= (average + (sd * 2f))));

				if (filteredValues.Count() > 0)
				{
					// Any NaN score leaves the current quality level untouched.
					if (filteredValues.All(val => !float.IsNaN(val)))
					{
						float score = filteredValues.Average();

						// Based on the device health, select an initial quality level
						if (score > QualityBenchmarkSettings.HighThreshold[(int)AppConfig.Instance.Quality])
						{
							AppConfig.Instance.SetQualityLevel(QualityLevel.HIGH);
						}
						else if (score > QualityBenchmarkSettings.MediumThreshold[(int)AppConfig.Instance.Quality])
						{
							AppConfig.Instance.SetQualityLevel(QualityLevel.MEDIUM);	
						}
						else if (score > QualityBenchmarkSettings.LowThreshold[(int)AppConfig.Instance.Quality])
						{
							AppConfig.Instance.SetQualityLevel(QualityLevel.LOW);
						}
						else
						{
							AppConfig.Instance.SetQualityLevel(QualityLevel.LOWEST);
						}
					}
				}

				PlayerPrefs.SetInt("LastQualityBenchmark", (int)AppConfig.Instance.Quality);
			}

			// Once disabled, Start/FinishBenchmark become no-ops.
			if (PlayerPrefs.GetInt("QualityBenchmarkCount", 0) >= 6)
			{
				initialized = false;
			}
		}
	}

	public void StartBenchmark(float lowFramerateCutoff, float lowPassFilterThreshold, float zeroFramerate, float oneFramerate, string id)
	{
		if (initialized)
		{
			// A duplicate running id throws, since Dictionary.Add rejects existing keys.
			currentBenchmarks.Add(id, new BenchmarkData(StartCoroutine(Benchmark(lowFramerateCutoff, lowPassFilterThreshold, zeroFramerate, oneFramerate, id))));
		}
	}

	public void StartBenchmark(float lowFramerateCutoff, float lowPassFilterThreshold, float zeroFramerate, float oneFramerate, string id, float duration)
	{
		if (initialized)
		{
			StartBenchmark(lowFramerateCutoff, lowPassFilterThreshold, zeroFramerate, oneFramerate, id);
			StartCoroutine(FinishAfterWait(id, duration));	
		}
	}

	public void StartBenchmark(string id)
	{
		if (initialized)
		{
			// Try to get settings; fail silently if id doesn't match any
			BenchmarkPreset preset;
			// An unknown id gives index -1, whose lookup throws; this turns that into a logged
			// no-op.
			try
			{
				preset = GetPreset(id);
			}
			catch (Exception)
			{
				Debug.Log("Failed getting benchmark preset for " + id);
				return;
			}

			StartBenchmark(10.0f, 0.02f, preset.zeroFramerate, preset.oneFramerate, id);

			// With no positive duration, the benchmark runs until FinishBenchmark or the next
			// level load.
			if (preset.duration > 0.0f)
			{
				StartCoroutine(FinishAfterWait(id, preset.duration));	
			}
		}
	}

	private IEnumerator FinishAfterWait(string id, float duration)
	{
		yield return new WaitForSeconds(duration);
		FinishBenchmark(id);
	}

	public void FinishBenchmark(string id)
	{
		if (initialized && currentBenchmarks.ContainsKey(id))
		{
			StopCoroutine(currentBenchmarks[id].coroutine);
			// Finishing within the first second of game time reports a score of 0.
			benchmarkCompleted(currentBenchmarks[id].score);
			currentBenchmarks.Remove(id);

			// All benchmarks share the 100 cap, so it is restored only after the last one ends.
			if (currentBenchmarks.Count == 0)
			{
				// Once all benchmarks are complete, reset target framerate
				ResetTargetFramerate();
			}
		}
	}

	private IEnumerator Benchmark(float lowFramerateCutoff, float lowPassFilterThreshold, float zeroFramerate, float oneFramerate, string id)
	{
		// Lifts the cap so readings are not clamped at the normal rate.
		SetTargetFrameRate();

		float accum = 0;

		float fps = 0f;
		List<float> fpsReadings = new List<float>();
		while (true)
		{
			// deltaTime is already scaled, so this is real frames per second: timeScale 0.5,
			// deltaTime 0.01 gives 50.
			fps = Time.timeScale / Time.deltaTime;
			
			if (fps >= lowFramerateCutoff)
			{
				fpsReadings.Add(fps);
				
				// Make sure storage cannot go past 500
				if (fpsReadings.Count > 500)
				{
					fpsReadings.RemoveAt(0);
				}

			}

			if (accum > 1)
			{
				accum = 0;
				List<float> filteredFramerate = fpsReadings.GetLowPassFilteredCollection(lowPassFilterThreshold);

				// Build score
				if (filteredFramerate.Count > 0)
				{
					currentBenchmarks[id].score = Remap01(filteredFramerate.Average(), zeroFramerate, oneFramerate);
				}
			}

 			yield return null;

			// Scaled time, so scoring pauses while timeScale is 0.
			accum += Time.deltaTime;
 		}
	}

	private BenchmarkPreset GetPreset(string id)
	{
		int index = QualityBenchmarkSettings.BenchmarkPresetsIds.IndexOf(id);
		return QualityBenchmarkSettings.BenchmarkPresets[index];
	}

	public void SetTargetFrameRate()
	{
		if (Application.targetFrameRate != 100)
		{
			Application.targetFrameRate = 100;
		}
	}

	private void ResetTargetFramerate()
	{
		Application.targetFrameRate = normalFramerate;
	}

	public void SetFramerateWhenPossible(int framerate)
	{
		// While benchmarks run, the rate is only stored for ResetTargetFramerate.
		if (!initialized || (initialized && currentBenchmarks != null && currentBenchmarks.Count == 0))
		{
			Application.targetFrameRate = framerate;
		}

		normalFramerate = framerate;
	}

	private static float Remap01(float value, float from, float to)
	{
		return (value - from) / (to - from);
	}
}
