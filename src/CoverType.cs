/// <summary>
/// Three kinds of cover a piece can lie under.
/// </summary>
public enum CoverType
{
	SNOW,
	GRASS,
	HONEY
}
