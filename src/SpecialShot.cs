/// <summary>
/// The four special shots SpecialShots detects and awards once per ball.
/// </summary>
public enum SpecialShot
{
	colorDash,
	longShot,
	superSlide,
	rimshotMaster
}
