/*
 * Handles the tutorial chest click. It zooms the view out of the chest, hides the popover, then
 * opens the chest.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialChest : MonoBehaviour {
	public TreasureChest	cofre;
	public TutorialPopover	tutorialPopover;

	public void ChestClic() {
		CastleTutorialsManager.Instance.ZoomOutChest();
		tutorialPopover.Hide();
		cofre.OnClick(true);
	}
}
