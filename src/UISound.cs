/// <summary>
/// Sound for PopoverAction: NONE plays nothing, ACCEPT matches CLICK, BACK matches CANCEL.
/// </summary>
public enum UISound
{
	NONE,
	CLICK,
	PLAY_CLICK,
	ACCEPT,
	CANCEL,
	BACK
}
