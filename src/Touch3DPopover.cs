/// <summary>
/// Closes the popover through UIController, with a cancel sound.
/// </summary>
public class Touch3DPopover : Popover
{
    public void CloseTouchPopover()
    {
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }
}
