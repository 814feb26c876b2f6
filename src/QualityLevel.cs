/// <summary>
/// Device quality, ordered from lowest to highest; the int value indexes the benchmark thresholds
/// and is stored in "LastQualityBenchmark".
/// </summary>
public enum QualityLevel
{
	LOWEST = 0,
	VERY_LOW = 0,
	LOW = 1,
	MEDIUM = 2,
	HIGH = 3
}
