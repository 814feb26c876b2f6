using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventPopover : Popover {

	public UserPropertyItem rewardItem;
	public GameObject itemsParent;
	public Text title;
	public Text text1;
	public Text text2;
    public Text buttonText;
    public EventProgressDrawer progressDrawer;

    public override void Show()
    {
        base.Show();
		RefreshData();
	}

    public override void Hide()
    {
        // Stops only this popover's coroutines; the progress drawer has its own, so its particles
        // are switched off separately.
        StopAllCoroutines();

        if (progressDrawer != null)
        {
            progressDrawer.TurnOffParticles();
        }

        base.Hide();
    }

    protected override void Update()
    {
		// Escape closes the popover unless the loading alert is up; base Update is not called.
		if ( Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
			ClosePopover();
		}
	}

	public virtual void ClosePopover(){
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }

    protected virtual void RefreshData(){

        if (title != null)
        {
            // name, desc and desc2 are localization keys, not display text.
            title.text = Singleton<Localization>.Instance.Get(Singleton<EventsManager>.Instance.WeekendEvent.name);
        }

        if (text1 != null)
        {
            text1.text = Singleton<Localization>.Instance.Get(Singleton<EventsManager>.Instance.WeekendEvent.desc);
        }

        if (text2 != null)
        {
            text2.text = Singleton<Localization>.Instance.Get(Singleton<EventsManager>.Instance.WeekendEvent.desc2);
        }

        InstantiateRewards(Singleton<EventsManager>.Instance.WeekendEvent);

		if(progressDrawer != null){
            progressDrawer.Init();
        }
    }

    public void InstantiateRewards(EventFFF2CheckPoint checkPoint, bool animate = false)
    {

        if (rewardItem == null || itemsParent == null || checkPoint == null) return;

        Dictionary<FrozenUserProperty, int> rewards = new Dictionary<FrozenUserProperty, int>();

        foreach (TreasureElement reward in checkPoint.GetPrizes())
        {

            // Pre-level fireballs merge into FireballPowerUps, so prizes of 2 and 3 show as one
            // item of 5.
            var rewardItemType = (reward.name != FrozenUserProperty.FireballPreLevelPowerUps) ? reward.name : FrozenUserProperty.FireballPowerUps;

            if (reward.hidden)
            {
                // Every hidden prize collapses into one None entry with quantity 0; hidden
                // quantities are never summed.
                rewards[FrozenUserProperty.None] = 0;
            }
            else
            if (!rewards.ContainsKey(rewardItemType))
            {
                rewards[rewardItemType] = reward.quantity;
            }
            else
            {
                rewards[rewardItemType] += reward.quantity;
            }
        }

        InstantiateRewards(rewards, animate);
    }

    /// <summary>
    /// checkPointNumber -1 gathers prizes from all checkpoints; any other value keeps only
    /// checkpoints whose level equals it.
    /// </summary>
    public void InstantiateRewards(EventFFF2 selectedEvent, int checkPointNumber = -1, bool animate = false)
    {
       
        if (rewardItem == null || itemsParent == null || selectedEvent == null) return;

        Dictionary<FrozenUserProperty, int> rewards = new Dictionary<FrozenUserProperty, int>();


        foreach(EventFFF2CheckPoint checkpoint in selectedEvent.checkpoints)
        {
            if(checkpoint.level == checkPointNumber || checkPointNumber == -1)
            {
                foreach (TreasureElement reward in checkpoint.GetPrizes())
                {
                    var rewardItemType = (reward.name != FrozenUserProperty.FireballPreLevelPowerUps) ? reward.name : FrozenUserProperty.FireballPowerUps;

                    // CheckpointPopover shows hidden prizes under their real type and quantity.
                    if (reward.hidden && !(this is CheckpointPopover))
                    {
                        rewards[FrozenUserProperty.None] = 0;
                    }
                    else
                    if (!rewards.ContainsKey(rewardItemType))
                    {
                        rewards[rewardItemType] = reward.quantity;
                    }
                    else
                    {
                        rewards[rewardItemType] += reward.quantity;
                    }
                }
            }
        }

        InstantiateRewards(rewards, animate);
    }

    protected void InstantiateRewards(Dictionary<FrozenUserProperty, int> rewards, bool animate = false)
    {

        if (rewardItem == null || itemsParent == null) return;

        // Children are removed from last to first so removal does not shift the indices still to
        // be visited.
        for (int i = itemsParent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(itemsParent.transform.GetChild(i).gameObject);
        }

        foreach (KeyValuePair<FrozenUserProperty, int> reward in rewards)
        {
            var instance = Instantiate(rewardItem);
            var transform = instance.transform;

            // SetParent keeps world position by default, so the local transform is reset
            // afterwards to place the item at the parent's origin.
            transform.SetParent(itemsParent.transform);

            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            instance.Customize(reward.Key, reward.Value);

            if (animate)
            {
                instance.Animate();
            }
        }

        if(scrollRect != null)
        {
            scrollRect.enabled = rewards.Count > 4;
        }
    }
}
