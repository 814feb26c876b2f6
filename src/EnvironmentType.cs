/// <summary>
/// Tells the production and development environments apart; PRODUCTION is zero.
/// </summary>
public enum EnvironmentType
{
	PRODUCTION,
	DEVELOPMENT
}
