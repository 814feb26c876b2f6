/// <summary>
/// The prize a wheel chest gave: what and how much.
/// </summary>
public class WheelChestElem
{
	public FrozenUserProperty Elem;
	public int Quantity;
}
