/// <summary>
/// Declares no named members, so a Difficulty value is zero or an integer cast.
/// </summary>
public enum Difficulty
{
}
