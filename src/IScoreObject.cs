/// <summary>
/// Exposes a Category string and a score per rebound count.
/// </summary>
public interface IScoreObject
{
	string Category { get; }
	int GetScore(int rebounds);
}
