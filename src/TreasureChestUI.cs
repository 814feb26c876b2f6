/*
 * Collects the treasure chest once when Escape is pressed, unless the alerts loading popover is
 * showing.
 */
using UnityEngine;


public class TreasureChestUI : MonoBehaviour {
 
	public TreasureChestController treasureChestController;
    private bool collected = false;

	protected void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) &&
		    !collected &&
		    !UIController.Instance.alertsLoadingPopover.IsShowed)
		{
            // The flag is set before Collect, so later Escape presses are ignored.
            collected = true;
			treasureChestController.Collect();
		}
	}
}
