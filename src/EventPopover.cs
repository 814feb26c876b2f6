/*
 * Base popover for the weekend event. Showing it fills the localized title and text fields from
 * the current WeekendEvent, lists the checkpoint rewards and initialises the progress drawer;
 * hiding it stops coroutines and particles. The two public InstantiateRewards overloads collect
 * prizes, from one checkpoint or from the event's checkpoints, into a quantity per property. The
 * protected overload then rebuilds the children of itemsParent from that dictionary. Subclasses
 * can override RefreshData and ClosePopover.
 */
using System.Collections.Generic;
using ElmeNex.Core;
using UnityEngine;
using UnityEngine.UI;

public class EventPopover : Popover
{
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
        StopAllCoroutines();

        if (progressDrawer != null)
            progressDrawer.TurnOffParticles();

        base.Hide();
    }

    protected override void Update()
    {
        // Escape closes the popover unless the alerts/loading popover is showing.
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            ClosePopover();
        }
    }

    public virtual void ClosePopover()
    {
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }

    protected virtual void RefreshData()
    {
        if (title != null)
        {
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

        // Called without a checkpoint number, so it lists the summed prizes of every checkpoint.
        InstantiateRewards(Singleton<EventsManager>.Instance.WeekendEvent);

        if (progressDrawer != null)
        {
            progressDrawer.Init(false);
        }
    }

    public void InstantiateRewards(EventFFF2CheckPoint checkPoint, bool animate = false)
    {
        if (rewardItem == null || itemsParent == null || checkPoint == null)
            return;

        Dictionary<FrozenUserProperty, int> items = new Dictionary<FrozenUserProperty, int>();
        foreach (TreasureElement element in checkPoint.GetPrizes())
        {
            // FireballPreLevelPowerUps are merged into FireballPowerUps, so 2 of one plus 3 of the
            // other show as a single item of 5.
            FrozenUserProperty type = element.name == FrozenUserProperty.FireballPreLevelPowerUps ? FrozenUserProperty.FireballPowerUps : element.name;

            // All hidden prizes collapse into one None entry with quantity 0, however many there
            // are, and their real type is not shown.
            if (element.hidden)
                items[FrozenUserProperty.None] = 0;
            else if (!items.ContainsKey(type))
                items[type] = element.quantity;
            else
                items[type] += element.quantity;
        }

        InstantiateRewards(items, animate);
    }

    public void InstantiateRewards(EventFFF2 selectedEvent, int checkPointNumber = -1, bool animate = false)
    {
        if (rewardItem == null || itemsParent == null || selectedEvent == null)
            return;

        Dictionary<FrozenUserProperty, int> items = new Dictionary<FrozenUserProperty, int>();
        foreach (EventFFF2CheckPoint checkPoint in selectedEvent.checkpoints)
        {
            // A checkPointNumber of -1 sums every checkpoint; any other value keeps only
            // checkpoints whose level equals it.
            if (checkPoint.level == checkPointNumber || checkPointNumber == -1)
            {
                foreach (TreasureElement element in checkPoint.GetPrizes())
                {
                    FrozenUserProperty type = element.name == FrozenUserProperty.FireballPreLevelPowerUps ? FrozenUserProperty.FireballPowerUps : element.name;

                    // CheckpointPopover instances list hidden prizes under their real type instead
                    // of the single None entry.
                    if (element.hidden && !(this is CheckpointPopover))
                        items[FrozenUserProperty.None] = 0;
                    else if (!items.ContainsKey(type))
                        items[type] = element.quantity;
                    else
                        items[type] += element.quantity;
                }
            }
        }

        InstantiateRewards(items, animate);
    }

    protected void InstantiateRewards(Dictionary<FrozenUserProperty, int> rewards, bool animate = false)
    {
        if (rewardItem == null || itemsParent == null)
            return;

        // Existing items are destroyed first, so repeated Show calls do not pile up duplicates.
        for (int i = itemsParent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(itemsParent.transform.GetChild(i).gameObject);
        }

        foreach (KeyValuePair<FrozenUserProperty, int> prop in rewards)
        {
            UserPropertyItem rI = Instantiate<UserPropertyItem>(rewardItem);
            Transform t = rI.transform;
            // SetParent keeps the world transform, so local position, rotation and scale are reset
            // afterwards to lay the item out under itemsParent.
            t.SetParent(itemsParent.transform);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;

            rI.Customize(prop.Key, prop.Value);

            if (animate)
                rI.Animate();
        }

        if (scrollRect != null)
            scrollRect.enabled = rewards.Count > 4;
    }
}
