/*
 * A map button that is made interactable at start and opens the Oaken popover once the user's max
 * level is at least 7.
 */
using UnityEngine;

public class OakenKioskButton : MapButton
{
    protected override void Start()
    {
        base.Start();

        interactable = true;
    }

    public override bool OnClick(bool ignoreBlock = false)
    {
        // base.OnClick runs first and runs on every click, even when the level check fails and
        // false is returned.
        if (base.OnClick(ignoreBlock) && SaveManager.Instance.User.MaxLevel >= 7)
        {
            MapUIController.Instance.ShowOakenPopover();
            return true;
        }

        return false;
    }
}
