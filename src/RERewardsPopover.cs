/*
 * Shows the player's final standing in the first pending ranked event and grants the prizes it
 * earned. Show takes that event and asks it for the scores. Once the callback finds the player's
 * row, DrawRewards fills either the premium layout or the plain list. Prizes are granted only on
 * closing: CollectRewards adds them, marks the event completed, drops it from the pending list and
 * saves, and only then is the popover hidden and the next pending event, if any, shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RERewardsPopover : Popover
{
	public GameObject elements;

	public GameObject loading;
	public GameObject error;
	
	public Text desc;

	public GameObject premiumRewards;
	public GameObject[] premiumRewardsElems;
	public GameObject premiumGold;
	public GameObject premiumSilver;
	public GameObject premiumBronze;
	public Text premiumPos;
	
	public GameObject normalRewards;
	public UserPropertyItem rewardItem;

	/// <summary>
	/// Set in Show to the first pending entry; CollectRewards later removes this same object from
	/// that list.
	/// </summary>
	RankedEvent rankedEvent;
	/// <summary>
	/// Stays null until the player is found in the ranking, and ClosePopover checks it to decide
	/// whether anything gets granted.
	/// </summary>
	EventFFF2CheckPoint checkpointReward;
	int position;
	string points;

	/// <summary>
	/// Guards ClosePopover so a second tap while saving cannot grant the prizes twice.
	/// </summary>
	bool closing;

	public override void Show()
	{
		base.Show();

		this.rankedEvent = Singleton<EventsManager>.Instance.rankedEventRewards[0];

		GetFinalPosition();

		Singleton<AnalyticsManager>.Instance.GameAction(rankedEvent.GetAnalyticsContext(), "revent_rewards");
	}

	void GetFinalPosition()
	{
		rankedEvent.GetScores(delegate(BackendResponse.BackendErrorResponse err, string[] ranking){
			// On an error or a missing ranking, the error panel replaces the loading spinner and
			// nothing is drawn.
			if(ranking == null || err != null) {
				loading.SetActive(false);
				error.SetActive(true);
				return;
			}

			// look for our position
			int i = 0;
			foreach(string s in ranking) {
				// Each ranking row is read as id:points, and its index in the array is the rank
				// minus one.
				string playerID = s.Split(':')[0];
				if(playerID == rankedEvent.userID) {
					// find the right award
					foreach(EventFFF2CheckPoint chk in rankedEvent.checkpoints) {
						// Checkpoints are scanned in order and the first whose level is at least
						// the rank wins, so with levels 1, 3 and 10 a rank of 2 gets the level-3
						// prizes.
						if((i + 1) <= chk.level) {
							position = i + 1;
							points = s.Split(':')[1];
							checkpointReward = chk;
							DrawRewards();
							return;
						}
					}
				}
				i++;
			}

			loading.SetActive(false);
		}, true);
	}

	void DrawRewards()
	{
		desc.text = Singleton<Localization>.Instance.Get(rankedEvent.rewardsText).Replace("xxx", position.ToString()).Replace("yyy", points);
		
		bool premium = false;
		// A prize set counts as premium when one of its prizes carries the single name checked
		// here.
		foreach(TreasureElement elem in checkpointReward.prizes) {
			if(elem.name == FrozenUserProperty.ElsaDressSpring) {
				premium = true;
				break;
			}
		}
		
		elements.SetActive(true);
		
		premiumRewards.SetActive(premium);
		
		// Display premium rewards
		if(premium) {
			desc.rectTransform.offsetMax = new Vector2(0, -50);

			// Prize i goes into slot i, so the premium prize leaves its own slot empty and prizes
			// past the last slot are not shown.
			for(int i = 0; i < checkpointReward.prizes.Length; i++) {
				if(i >= premiumRewardsElems.Length) {
					break;
				}
				
				if(checkpointReward.prizes[i].name == FrozenUserProperty.ElsaDressSpring) {
					continue;
				}
				
				UserPropertyItem item = Instantiate<UserPropertyItem>(this.rewardItem);
				RectTransform rect = item.transform as RectTransform;
				rect.SetParent(premiumRewardsElems[i].transform);
				rect.anchoredPosition3D = Vector3.zero;
				rect.sizeDelta = Vector2.zero;
				rect.localRotation = Quaternion.identity;
				rect.localScale = Vector3.one;
				
				item.Customize(checkpointReward.prizes[i].name, checkpointReward.prizes[i].quantity);
			}

			// Ranks 1 to 3 light one medal; any other rank shows only the number.
			premiumGold.SetActive(position == 1);
			premiumSilver.SetActive(position == 2);
			premiumBronze.SetActive(position == 3);

			premiumPos.text = position.ToString();
		}
		// Normal rewards
		else {
			for(int i = 0; i < checkpointReward.prizes.Length; i++)
			{
				UserPropertyItem item = Instantiate<UserPropertyItem>(this.rewardItem);
				Transform t = item.transform;
				t.SetParent(normalRewards.transform);
				t.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
				t.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
				t.localRotation = Quaternion.identity;
				t.localScale = Vector3.one;
				
				item.Customize( checkpointReward.prizes[i].name, checkpointReward.prizes[i].quantity );
				item.Animate();
			}
		}
		
		loading.SetActive(false);
	}

	void CollectRewards(Action<bool> callback)
	{
		loading.SetActive(true);

		bool premium = false;
		foreach(TreasureElement element in checkpointReward.prizes) {//increase our player properties
			Singleton<SaveManager>.Instance.User.IncreaseProperty(element.name, element.quantity, false);
			if(element.name == FrozenUserProperty.ElsaDressSpring) {
				premium = true;
			}
		}

		rankedEvent.SetCompleted();

		// Removing it before ClosePopover checks ShowRankedEventRewards lets that check move on to
		// the next pending event.
		Singleton<EventsManager>.Instance.rankedEventRewards.Remove(rankedEvent);
		
		Singleton<SaveManager>.Instance.SaveUser(delegate() {
			loading.SetActive(false);
			callback(premium);
		}, false);
	}

	public void ClosePopover()
	{
		if (closing)
			return;

		closing = true;

		if (checkpointReward != null) {
			CollectRewards(delegate(bool premium) {
				if(premium) {
					MapUIController.Instance.RefreshBoxButtons();
					MapUIController.Instance.ShowDressesButtonClicked();
				}

				UIController.PopoverAction(false, delegate(){
					this.Hide();

					if(Singleton<EventsManager>.Instance.ShowRankedEventRewards) {
						MapUIController.Instance.ShowRankedEventRewardsPopover();
					}
				}, UISound.CANCEL);
			});
		}else{
			UIController.PopoverAction(false, delegate(){
				this.Hide();

				if(Singleton<EventsManager>.Instance.ShowRankedEventRewards) {
					MapUIController.Instance.ShowRankedEventRewardsPopover();
				}
			}, UISound.CANCEL);
		}
	}
	
}
