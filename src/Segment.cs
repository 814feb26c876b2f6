/// <summary>
/// Player segment, rolled from 0 to 15 and stored in "ActualSegment". Its name picks the files
/// Config_&lt;Segment&gt; and LevelsData_&lt;Segment&gt;.
/// </summary>
public enum Segment
{
	DEFAULT,
	SEGMENT_1,
	SEGMENT_2,
	SEGMENT_3,
	SEGMENT_4,
	SEGMENT_5,
	SEGMENT_6,
	SEGMENT_7,
	SEGMENT_8,
	SEGMENT_9,
	SEGMENT_10,
	SEGMENT_11,
	SEGMENT_12,
	SEGMENT_13,
	IN_PROGRESS,
	EXTRA_LEVELS
}
