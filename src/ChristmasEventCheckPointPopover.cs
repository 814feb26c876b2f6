using UnityEngine;
using UnityEngine.UI;

public class ChristmasEventCheckPointPopover : ProgressEventPopover
{
	public GameObject[] checkPointObjects;

	protected override void RefreshData()
	{
		base.RefreshData();
		// Activates only the object for this popover's checkpoint. Indexes past checkPointObjects
		// and empty slots are skipped.
		for (int i = 0; i < Singleton<EventsManager>.Instance.ProgressEvent.checkpoints.Length; i++)
		{
			if (checkPointObjects.Length > i && (bool)checkPointObjects[i])
			{
				checkPointObjects[i].SetActive(Singleton<EventsManager>.Instance.ProgressEvent.checkpoints[i].level == _checkPoint.level);
			}
		}
	}
}
