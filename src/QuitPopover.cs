using UnityEngine;
using UnityEngine.UI;

public class QuitPopover : Popover
{
    /// <summary>
    /// Escape, which Unity also reports for the Android back key, closes the popover rather than
    /// quitting.
    /// </summary>
    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseQuitPopover();
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void CloseQuitPopover()
    {
        UIController.PopoverAction(false, MapUIController.Instance.quitPopover.Hide, UISound.CANCEL);
    }
}
