/*
 * Info popover for one checkpoint: Show stores the level before base.Show so RefreshData can find
 * it, then the texts and reward items are filled.
 */
using UnityEngine;

public class RewardsPopover : EventPopover
{
	int _checkPointLevel = -1;

	public RewardsPopover()
	{

	}

	public void Show(int checkPointLevel)
	{
		this._checkPointLevel = checkPointLevel;
		base.Show ();
	}

	protected override void RefreshData ()
	{
		EventFFF2CheckPoint chk = null;
		EventFFF2CheckPoint prevChk = null;
		// The loop stops at the first checkpoint whose level matches, and the entry before it in
		// the array is taken as the previous step.
		for(int i = 0; Singleton<EventsManager>.Instance.WeekendEvent.checkpoints.Length > i; i++)
		{
			if(Singleton<EventsManager>.Instance.WeekendEvent.checkpoints[i].level == this._checkPointLevel)
			{
				chk = Singleton<EventsManager>.Instance.WeekendEvent.checkpoints[i];
				if(i > 0) prevChk = Singleton<EventsManager>.Instance.WeekendEvent.checkpoints[i-1];

				break;
			}
		}

		//calculate gems remain to get reward
		int remainLevel = chk.level - (prevChk != null ? prevChk.level : 0);

		if(this.title != null)
			this.title.text = Singleton<Localization>.Instance.Get("rewards");
		
		if(this.text1 != null)
			this.text1.text = string.Format(Singleton<Localization>.Instance.Get("rewards_info"), remainLevel);
		
		if(this.text2 != null)
			this.text2.text = Singleton<Localization>.Instance.Get(Singleton<EventsManager>.Instance.WeekendEvent.rewardsText);

		InstantiateRewards( Singleton<EventsManager>.Instance.WeekendEvent, _checkPointLevel, false ); 
	}

	
}
