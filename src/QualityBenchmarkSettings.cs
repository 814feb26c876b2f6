using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The asset is loaded by name from Resources. If it is missing, a default instance exists only in
/// memory, and changes to it are lost.
/// </summary>
public class QualityBenchmarkSettings : ScriptableObject {

	private const string SettingsAssetName = "QualityBenchmarkSettings";

	private const string SettingsPath = "Resources";

	private const string SettingsAssetExtension = ".asset";

	public const int MAX_BENCHMARKS = 6;

	public const int MAX_READINGS = 500;

	public const float SAMPLE_FREQ = 1f;

	public const float LOW_FRAMERATE_CUTOFF = 10f;

	public const float LOWPASS_FILTER_THRESHOLD = 0.02f;

	private static QualityBenchmarkSettings instance;
	
	[SerializeField]
	private List<string> benchmarkPresetsIds;
	
	[SerializeField]
	private List<BenchmarkPreset> benchmarkPresets;

	[SerializeField]
	private float[] lowThreshold = new float[] { float.MaxValue, float.MinValue, float.MinValue, float.MinValue };
	
	[SerializeField]
	private float[] mediumThreshold = new float[] { float.MaxValue, 0.2f, 0f, -0.2f };
	
	[SerializeField]
	private float[] highThreshold = new float[] { float.MaxValue, 1f, 1f, 0.5f };
	
	public static float[] LowThreshold {
		
		get { return Instance.lowThreshold; }
		// The setters compare references only. Editing elements of the returned array changes the
		// shared array in place.
		set {
			if (Instance.lowThreshold != value) {
				Instance.lowThreshold = value;
				DirtyEditor ();
			}
		}
	}
	
	public static float[] MediumThreshold {
		
		get { return Instance.mediumThreshold; }
		set {
			if (Instance.mediumThreshold != value) {
				Instance.mediumThreshold = value;

				DirtyEditor ();
			}
		}
	}
	
	public static float[] HighThreshold {
		
		get { return Instance.highThreshold; }
		set {
			if (Instance.highThreshold != value) {
				Instance.highThreshold = value;
				DirtyEditor ();
			}
		}
	}

	public static List<string> BenchmarkPresetsIds {
		
		get {
			// A null list is replaced with an empty one, so callers never receive null.
			if (Instance.benchmarkPresetsIds == null) {

				Instance.benchmarkPresetsIds = new List<string> ();
			}
			return Instance.benchmarkPresetsIds;
		}
		set {
			if (Instance.benchmarkPresetsIds != value) {
				Instance.benchmarkPresetsIds = value;
				DirtyEditor ();
			}
		}
	}

	public static List<BenchmarkPreset> BenchmarkPresets {

		get {
			if (Instance.benchmarkPresets == null) {
				
				Instance.benchmarkPresets = new List<BenchmarkPreset>();
			}
			return Instance.benchmarkPresets;
		}
		set {
			if (Instance.benchmarkPresets != value) {
				Instance.benchmarkPresets = value;
				DirtyEditor ();
			}
		}
	}

	static QualityBenchmarkSettings Instance {
		
		get {
			// The first lookup is cached for the rest of the session.
			if (instance == null) {
				
				instance = Resources.Load (SettingsAssetName) as QualityBenchmarkSettings;
				
				if (instance == null) {
					
					instance = CreateInstance<QualityBenchmarkSettings> ();
				}
			}
			return instance;
		}
	}

	public static void SettingsChanged () {
		DirtyEditor ();
	}
	
	static void DirtyEditor () {
	}
}
