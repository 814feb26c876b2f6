/// <summary>
/// Event map indicator drawn as a 3D character on the pedestals.
/// </summary>
public abstract class Event3DUserIndicator : EventUserIndicator
{
}
