/// <summary>
/// Four sunflower stages, from Closed through two semi-opened steps to Opened.
/// </summary>
public enum SunflowerState
{
	Closed,
	SemiOpened1,
	SemiOpened2,
	Opened
}
