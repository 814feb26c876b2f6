/// <summary>
/// The two soft currencies, COINS and KEYS, valued 0 and 1.
/// </summary>
public enum SoftCurrency
{
	COINS,
	KEYS
}
