/// <summary>
/// Dynamic-difficulty parameter names; Blizzard, value zero, is the only one declared.
/// </summary>
public enum DynamicDifficultyParameter
{
	Blizzard
}
