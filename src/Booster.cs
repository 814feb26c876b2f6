/// <summary>
/// Booster choices: none, or one of six special ball kinds.
/// </summary>
public enum Booster
{
	none,
	doubleBall,
	fireBall,
	growingBall,
	gummyBall,
	scoreMultBall,
	shockWaveBall
}
