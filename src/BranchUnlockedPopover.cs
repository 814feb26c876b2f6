using UnityEngine;
using System.Collections;

public class BranchUnlockedPopover : Popover
{
    public UserPropertyItem rewardItem;
    public GameObject itemsParent;

    public UnityEngine.UI.Text desc;
    public UnityEngine.UI.Text timer;

    private Treasure _treasure;

    public void Show(Treasure treasure)
    {
        base.Show();
        _treasure = treasure;

        InstantiateRewards(treasure);

        StartCoroutine(UpdateCounter(treasure));

        Singleton<AnalyticsManager>.Instance.GameAction("limited_branch" + _treasure.branch.ToString(), "limited_branch_launch", string.Empty, string.Empty, _treasure.branch, string.Empty);
    }

    public void InstantiateRewards(Treasure treasure, bool animate = false)
    {
        if(rewardItem == null || itemsParent == null)
            return;

        // Old reward items are cleared so repeated calls do not stack them.
        for (int i = itemsParent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(itemsParent.transform.GetChild(i).gameObject);
        }

        //DUPLICATE CHECK BLOCK
        FrozenUserProperty frozenUserProperty;
        System.Collections.Generic.Dictionary<FrozenUserProperty, int> itemsDictionary = new System.Collections.Generic.Dictionary<FrozenUserProperty, int>();

        foreach (TreasureElement element in treasure.elements)
        {
            //PreLevelPowerUps are the same as Fireball PowerUps, so we change it
            frozenUserProperty = (element.name == FrozenUserProperty.FireballPreLevelPowerUps) ? FrozenUserProperty.FireballPowerUps : element.name;

            if (!itemsDictionary.ContainsKey(frozenUserProperty))
            {
                itemsDictionary[frozenUserProperty] = element.quantity;
            }
            else
            {
                itemsDictionary[frozenUserProperty] += element.quantity;
            }
        }

        //Instantiate rewards
        foreach (System.Collections.Generic.KeyValuePair<FrozenUserProperty, int> item in itemsDictionary)
        {
            UserPropertyItem newItem = (UserPropertyItem)Instantiate(rewardItem);

            Transform _transform = newItem.transform;

            // Local position, rotation and scale are reset after parenting so the item sits at the
            // parent's layout origin.
            _transform.SetParent(itemsParent.transform);
            _transform.localPosition = Vector3.zero;
            _transform.localRotation = Quaternion.identity;
            _transform.localScale = Vector3.one;

            newItem.Customize(item.Key, item.Value);

            if (animate)
                newItem.Animate();
        }

        if (scrollRect != null)
            scrollRect.enabled = itemsDictionary.Count > 4;
    }

    IEnumerator UpdateCounter(Treasure treasure)
    {
        var waiter = new WaitForSeconds(0.05f);

        int time = 0;
        int unlockedTime = Singleton<SaveManager>.Instance.User.GetIntProgressPref("unlocked_time_branch_" + treasure.branch, 0);
        SummerBranchLimitation limitation = Singleton<AppConfig>.Instance.GetBranchLimitation(treasure.branch);

        // The countdown stops early if the branch stops being playable. If it is unplayable from
        // the start, time stays 0 and the purchase popover opens at once.
        while (MapController.CanPlayBranch(treasure.branch))
        {
            // Remaining seconds = allowed hours * 3600 - seconds since unlock. Example: 48 h with
            // 3600 s elapsed gives 169200 s, or 47 h.
            time = limitation.timeToComplete * 3600 - (Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate - unlockedTime);
            int hours = Mathf.FloorToInt(time / 3600);

            if (time <= 0)
                break;

            // More than 36 hours shows whole days only, so 47 h reads "1 days".
            if (hours > 36)
            {
                timer.text = Mathf.FloorToInt(hours / 24) + " " + Singleton<Localization>.Instance.Get("days");
            }
            else
            {
                // Example: 3725 s shows 01:02:05. Under an hour, 125 s shows 02:05.
                if (hours >= 1)
                    timer.text = hours.ToString("00") + ":" + ((time-(hours*3600))/60).ToString("00")+":"+(time%60).ToString("00");
                else
                    timer.text = (time/60).ToString("00")+":"+(time%60).ToString("00");
            }

            yield return waiter;
        }

        if (time <= 0)
        {
            Hide();
            MapUIController.Instance.ShowPurchaseUnlockBranchPopover(treasure);
        }
    }

    public void PlayButtonClicked()
    {
        UIController.PopoverAction(false, Hide, UISound.CLICK);
    }

    public void CloseButtonClicked()
    {
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }
}
