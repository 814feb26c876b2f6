using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ElmeNex.Core;

public class TreasureChestController : MonoBehaviour
{
	public static TreasureChestController instance;

	public GameObject Treasure, Shine;

	public Animator ElementsAnimator;
	public Text Message;

	public GameObject CoinsElement, SnowgiesElement, SuperAimElement, UndoElement, AirDropElement, SunBlastElement, FireballElement, GrowingBallElement, DoubleBallElement, InfiniteLivesElement;

	public GameObject Anim1Center, Anim2Left, Anim2Right, Anim3Left, Anim3Center, Anim3Right;

	public GameObject ElemParticlesIdle, ElemParticlesOff;

	private int numElems;
	private bool hasBeenCollected;

	[HideInInspector] public Treasure TreasureOpened;

	// Use this for initialization
	void Awake()
	{
		instance = this;
	}

	public void Collect()
	{
		// Rewards are granted at most once per Show; Show clears this flag.
		if (hasBeenCollected)
		{
			return;
		}
		hasBeenCollected = true;

		SoundManager.Instance.PlayOneShot(SoundManager.Instance.dailyRewardCollect);
		// Analytics get an empty player id when nobody is logged in.
		string player_id = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
		// Event chests reward the weekend event inside the event scene and the progress event on
		// the map. With neither scene present, nothing is granted.
		if(TreasureOpened.id == "EventChest") {
			if(EventScene.Instance != null) {
				GiveEventCheckpointReward(Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel, Singleton<EventsManager>.Instance.WeekendEvent.checkpoints, (EventFFF2CheckPoint checkPoint, int index) => {
					Singleton<EventsManager>.Instance.WeekendEvent.Progress.checkpointsRewarded.Add(Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel);
					Singleton<EventsManager>.Instance.WeekendEvent.Progress.levelWon = false;
					Singleton<EventsManager>.Instance.WeekendEvent.Progress.Save();
					string analyticsContext = Singleton<EventsManager>.Instance.WeekendEvent.GetAnalyticsContext();
					if(TreasureOpened.GetCoins() > 0) {
						Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(player_id, TreasureOpened.GetCoins(), "chest_unlocked", 1, analyticsContext, "earn", Singleton<SaveManager>.Instance.User.Coins, "none", checkPoint.level, "coins");
					}
					Singleton<AnalyticsManager>.Instance.GameAction(analyticsContext, "challenge_reward_" + index, string.Empty, string.Empty, checkPoint.level, string.Empty);
					// Reaching the final checkpoint also reports the event as complete.
					if(checkPoint == Singleton<EventsManager>.Instance.WeekendEvent.checkpoints.Last()) {
						Singleton<AnalyticsManager>.Instance.GameAction(analyticsContext, "event_complete", string.Empty, string.Empty, Singleton<SaveManager>.Instance.User.EventCompletedTimes(Singleton<EventsManager>.Instance.WeekendEvent.id), string.Empty);
					}
				});
			} else if(MapController.instance != null) {
				GiveEventCheckpointReward(Singleton<SaveManager>.Instance.User.MaxLevel, Singleton<EventsManager>.Instance.ProgressEvent.checkpoints, (EventFFF2CheckPoint checkPoint, int index) => {
					Singleton<EventsManager>.Instance.ProgressEvent.Progress.checkpointsRewarded.Add(Singleton<SaveManager>.Instance.User.MaxLevel);
					Singleton<EventsManager>.Instance.ProgressEvent.Progress.Save();
					if(Singleton<EventsManager>.Instance.ProgressEvent.EventCompleted) {
						Singleton<SaveManager>.Instance.User.SetEventCompleted(Singleton<EventsManager>.Instance.ProgressEvent.id);
					}
					string analyticsContext = Singleton<EventsManager>.Instance.ProgressEvent.GetAnalyticsContext();
					if(TreasureOpened.GetCoins() > 0) {
						Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(player_id, TreasureOpened.GetCoins(), "chest_unlocked", 1, analyticsContext, "earn", Singleton<SaveManager>.Instance.User.Coins, "none", checkPoint.level, "coins");
					}
					Singleton<AnalyticsManager>.Instance.GameAction(analyticsContext, "challenge_reward_" + index, string.Empty, string.Empty, checkPoint.level, string.Empty);
					if(checkPoint == Singleton<EventsManager>.Instance.ProgressEvent.checkpoints.Last()) {
						Singleton<AnalyticsManager>.Instance.GameAction(analyticsContext, "event_complete", string.Empty, string.Empty, Singleton<SaveManager>.Instance.User.EventCompletedTimes(Singleton<EventsManager>.Instance.ProgressEvent.id), string.Empty);
					}
				});
			}
		} else {
			bool isSeasonChest = false;
			// A reopenable limited branch is reset rather than marked opened. Score and stars are
			// deleted for every level below the chest's level, so a chest at level 3 clears
			// indices 2, 1 and 0.
			if(Singleton<AppConfig>.Instance.BranchHasLimitation(TreasureOpened.branch) && Singleton<AppConfig>.Instance.GetBranchLimitation(TreasureOpened.branch).canBeReopened) {
				for(int index = TreasureOpened.level - 1; index >= 0; index--) {
					Level.LevelIndex levelId = new Level.LevelIndex(index, TreasureOpened.branch);
					Singleton<SaveManager>.Instance.User.DeleteScore(levelId.CodifiedIndex);
					Singleton<SaveManager>.Instance.User.DeleteStars(levelId.CodifiedIndex);
				}
				Singleton<SaveManager>.Instance.User.SetIntProgressPref("unlocked_time_branch_" + TreasureOpened.branch, 1, false);
				isSeasonChest = true;
				Level.Instance.ReloadLevelsInfo();
			} else {
				// Other chests are marked opened by their id.
				Singleton<SaveManager>.Instance.User.SetIntProgressPref(TreasureOpened.id, 1, false);
			}
			foreach(TreasureElement elem in TreasureOpened.elements) {
				Singleton<SaveManager>.Instance.User.IncreaseProperty(elem.name, elem.quantity, false);
			}
			// One save after all elements are added. The season flag is passed through only for
			// reset branches.
			Singleton<SaveManager>.Instance.SaveUser(null, isSeasonChest);
			if(Singleton<AppConfig>.Instance.BranchHasLimitation(TreasureOpened.branch)) {
				string context = "limited_branch_" + TreasureOpened.branch;
				Singleton<AnalyticsManager>.Instance.GameAction(context, "limited_branch_reward", string.Empty, string.Empty, TreasureOpened.level, string.Empty);
				if(TreasureOpened.GetCoins() > 0) {
					Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(player_id, TreasureOpened.GetCoins(), "chest_unlocked", 1, context, "earn", Singleton<SaveManager>.Instance.User.Coins, "none", TreasureOpened.level, "coins");
				}
			} else if(TreasureOpened.GetCoins() > 0) {
                Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(player_id, TreasureOpened.GetCoins(), "chest_unlocked", 1, "chest_unlocked_" + TreasureOpened.branch, "earn", Singleton<SaveManager>.Instance.User.Coins, "none", TreasureOpened.level, "coins");
			}
		}

		// Level buttons are rebuilt so they show the changed scores, stars or unlocks.
		LevelButton.InitAllActiveLevelButtons();

		HideElements();
	}

	/// <summary>
	/// Grants only the first checkpoint whose level equals currentLevel. If none matches, nothing
	/// is granted or saved. The index is 1-based because it is incremented before the comparison,
	/// so the first checkpoint reports "challenge_reward_1".
	/// </summary>
	void GiveEventCheckpointReward(int currentLevel, EventFFF2CheckPoint[] checkPoints, System.Action<EventFFF2CheckPoint, int> onRewardGiven) {
		int index = 0;
        foreach(EventFFF2CheckPoint checkPoint in checkPoints) {
			index++;
            if(checkPoint.level == currentLevel) {
                foreach(TreasureElement elem in checkPoint.GetPrizes()) {
                    Singleton<SaveManager>.Instance.User.IncreaseProperty(elem.name, elem.quantity, false);
                }
				// The callback runs after the prizes are added, so the coin balance it reports
				// already includes them.
				if(onRewardGiven != null) {
					onRewardGiven(checkPoint, index);
				}
                Singleton<SaveManager>.Instance.SaveUser(null, false);
                break;
            }
        }
	}

	public void Show()
	{
		// Re-arms Collect for this opening.
		hasBeenCollected = false;
		Treasure.SetActive(true);
		Message.text = Singleton<Localization>.Instance.Get(TreasureOpened.message);
		// Substitutes the chest's coin total into the localized message, for example "<coins>"
		// with 50 coins becomes "50".
		if(Message.text.Contains("<coins>")) {
			Message.text = Message.text.Replace("<coins>", TreasureOpened.GetCoins().ToString());
		}
		Singleton<AnalyticsManager>.Instance.GameAction(TreasureOpened.QuantitiesToString(), "chest_unlocked", TreasureOpened.ToString(), string.Empty, TreasureOpened.branch, string.Empty);
	}

	public void Hide()
	{
		Treasure.SetActive(false);
	}

	public void ShowOverlay()
	{
		Overlay.Instance.Show();
	}

	public void HideOverlay()
	{
		Overlay.Instance.Hide();
	}

	public void ShowShine()
	{
		StartCoroutine(showShine());
	}

	/// <summary>
	/// Keeps the current RGB and fades alpha over 0.2 seconds. After 0.1 seconds the alpha is 0.5.
	/// </summary>
	IEnumerator showShine()
	{
		Shine.SetActive(true);

		Color actualColor = Shine.GetComponent<RawImage>().color;

		float time = 0f;
		float alphaFadeInDuration = 0.2f;
		while (time < alphaFadeInDuration)
		{
			yield return null;
			time += Time.deltaTime;

			Shine.GetComponent<RawImage>().color = new Color(actualColor.r, actualColor.g, actualColor.b, time / alphaFadeInDuration);
		}
	}

	public void HideShine()
	{
		StartCoroutine(hideShine());
	}

	IEnumerator hideShine()
	{
		Color actualColor = Shine.GetComponent<RawImage>().color;

		float time = 0f;
		float alphaFadeOutDuration = 0.2f;
		while (time < alphaFadeOutDuration)
		{
			yield return null;
			time += Time.deltaTime;

			Shine.GetComponent<RawImage>().color = new Color(actualColor.r, actualColor.g, actualColor.b, 1f - time / alphaFadeOutDuration);
		}

		Shine.SetActive(false);
	}

	/// <summary>
	/// Layouts and animations exist only for one, two or three elements. Index picks left, centre
	/// or right within the layout.
	/// </summary>
	public void AnimElements(TreasureElement[] elements)
	{
		numElems = elements.Length;


		int index = 0;
		foreach (TreasureElement elem in elements)
		{
			index++;

			GameObject elemGO = null;

			if (elem.name == FrozenUserProperty.Coins)
			{
				elemGO = Instantiate(CoinsElement);
			}
			else if (elem.name == FrozenUserProperty.SnowgiesPowerUps)
			{
				elemGO = Instantiate(SnowgiesElement);
			}
			else if (elem.name == FrozenUserProperty.SuperAimPowerUps)
			{
				elemGO = Instantiate(SuperAimElement);
			}
			else if (elem.name == FrozenUserProperty.UndoPowerUps)
			{
				elemGO = Instantiate(UndoElement);
			}
			else if (elem.name == FrozenUserProperty.BoostersPackPowerUps)
			{
				elemGO = Instantiate(AirDropElement);
			}
			else if (elem.name == FrozenUserProperty.SunBlastPowerUps)
			{
				elemGO = Instantiate(SunBlastElement);
			}
			else if (elem.name == FrozenUserProperty.FireballPowerUps || elem.name == FrozenUserProperty.FireballPreLevelPowerUps)
			{
				elemGO = Instantiate(FireballElement);
			}
			else if (elem.name == FrozenUserProperty.GrowingBallPreLevelPowerUps)
			{
				elemGO = Instantiate(GrowingBallElement);
			}
			else if (elem.name == FrozenUserProperty.DoubleBallPreLevelPowerUps)
			{
				elemGO = Instantiate(DoubleBallElement);
			}
			else if (elem.name == FrozenUserProperty.InfiniteLives)
			{
				elemGO = Instantiate(InfiniteLivesElement);
			}

			Text txt = elemGO.GetComponentInChildren<Text>();
			if (txt != null)
			{
				// Infinite lives show a quantity followed by the localized hour abbreviation.
				txt.text = elem.name == FrozenUserProperty.InfiniteLives ? elem.quantity.ToString() + Singleton<Localization>.Instance.Get("hour_abbr") : elem.quantity.ToString();
			}

			if(numElems == 1) {
				elemGO.transform.SetParent(Anim1Center.transform);
			} else if(numElems == 2) {
				if(index == 1) {
					elemGO.transform.SetParent(Anim2Left.transform);
				} else {
					elemGO.transform.SetParent(Anim2Right.transform);
				}
			} else if (numElems == 3)
			{
				if (index == 1)
				{
					elemGO.transform.SetParent(Anim3Left.transform);
				}
				else if (index == 2)
				{
					elemGO.transform.SetParent(Anim3Center.transform);
				}
				else
				{
					elemGO.transform.SetParent(Anim3Right.transform);
				}
			}

			// SetParent keeps the world transform, so the local values are reset to centre the
			// element on its anchor and size it from the anchor.
			elemGO.transform.localPosition = Vector3.zero;
			elemGO.transform.localScale = Vector3.one;
			elemGO.transform.localRotation = Quaternion.Euler(Vector3.zero);
			elemGO.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		}

		if (numElems == 1)
		{
			ElementsAnimator.Play("Animation_elements01");
		}
		else if (numElems == 2)
		{
			ElementsAnimator.Play("Animation_elements02");
		}
		else if (numElems == 3)
		{
			ElementsAnimator.Play("Animation_elements03");
		}
	}

	void HideElements()
	{
		if (numElems == 1)
		{
			CreateElemParticle(Anim1Center);
		}
		else if (numElems == 2)
		{
			CreateElemParticle(Anim2Left);
			CreateElemParticle(Anim2Right);
		}
		else if (numElems == 3)
		{
			CreateElemParticle(Anim3Left);
			CreateElemParticle(Anim3Center);
			CreateElemParticle(Anim3Right);
		}
		StartCoroutine(DestroyElems());
	}

	/// <summary>
	/// The element is still child 0 here, because the particle is appended after it.
	/// </summary>
	void CreateElemParticle(GameObject parent)
	{
		GameObject elemParticlesOff = Instantiate(ElemParticlesOff);
		elemParticlesOff.transform.SetParent(parent.transform);
		elemParticlesOff.transform.localPosition = Vector3.zero;
		Destroy(parent.transform.GetChild(0).gameObject);
	}

	IEnumerator DestroyElems()
	{
		// The one-second wait lets the "off" particles play before the anchors are emptied of both
		// the particles and the elements.
		yield return new WaitForSeconds(1f);
		if (numElems == 1)
		{
			DestroyChildren(Anim1Center);
		}
		else if (numElems == 2)
		{
			DestroyChildren(Anim2Left);
			DestroyChildren(Anim2Right);
		}
		else if (numElems == 3)
		{
			DestroyChildren(Anim3Left);
			DestroyChildren(Anim3Center);
			DestroyChildren(Anim3Right);
		}
		// Broadcast only after cleanup, so anchors are empty for the next chest.
		Messenger.Broadcast("HideTreasureChest");
	}

	void DestroyChildren(GameObject parent)
	{
		// Destroy is deferred to the end of the frame, so childCount stays stable while iterating
		// by index.
		for (int i = 0; i < parent.transform.childCount; i++)
		{
			Transform child = parent.transform.GetChild(i);
			Destroy(child.gameObject);
		}
	}
}
