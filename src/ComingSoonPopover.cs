using System.Collections;
using TMPro;
using UnityEngine;

public class ComingSoonPopover : EventPopover
{
	public TextMeshProUGUI comingSoonTimer;

	protected override void RefreshData()
	{
		// Stops any earlier timer so repeated refreshes don't run several in parallel.
		StopAllCoroutines();
		base.RefreshData();
		StartCoroutine(UpdateComingSoonTimer());
	}

	private IEnumerator UpdateComingSoonTimer()
	{
		WaitForSeconds waiter = new WaitForSeconds(0.05f);
		int time;
		while (true)
		{
			// Seconds left until initTime, measured against local or UTC seconds depending on
			// utcTime.
			time = (int)Singleton<EventsManager>.Instance.WeekendEvent.initTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds - ((!Singleton<EventsManager>.Instance.WeekendEvent.utcTime) ? Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate : Singleton<AppConfig>.Instance.UtcTotalSecondsFromBaseDate);
			int hours = Mathf.FloorToInt(time / 3600);
			if (time <= 0)
			{
				break;
			}
			// Above 36 h it shows whole days, so 50 h gives "2 days". From 1 to 36 h it shows
			// hh:mm:ss, so 3725 s gives 01:02:05. Below one hour it shows mm:ss.
			if (hours > 36)
			{
				comingSoonTimer.text = Mathf.FloorToInt((float)hours / 24f) + " " + Singleton<Localization>.Instance.Get("days");
			}
			else if (hours >= 1)
			{
				comingSoonTimer.text = hours.ToString("00") + ":" + ((time - hours * 3600) / 60).ToString("00") + ":" + (time % 60).ToString("00");
			}
			else
			{
				comingSoonTimer.text = (time / 60).ToString("00") + ":" + (time % 60).ToString("00");
			}
			yield return waiter;
		}
		// Reached only once time hits zero. The popover then hands over to the event enter
		// popover.
		if (time <= 0)
		{
			Hide();
			MapUIController.Instance.ShowEventEnterPopover();
		}
	}
}
