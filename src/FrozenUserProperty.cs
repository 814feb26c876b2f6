/// <summary>
/// None is member zero, so an unset field of this type reads None.
/// </summary>
public enum FrozenUserProperty
{
	None,
	Coins,
	Lives,
	InfiniteLives,
	SnowgiesPowerUps,
	SuperAimPowerUps,
	UndoPowerUps,
	BoostersPackPowerUps,
	SunBlastPowerUps,
	FireballPowerUps,
	FireballPreLevelPowerUps,
	GrowingBallPreLevelPowerUps,
	DoubleBallPreLevelPowerUps,
	ElsaDressSpring
}
