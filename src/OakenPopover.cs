using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;
using Color = UnityEngine.Color;

/// <summary>
/// Reward wheel popover. Shows the spin wheel, the wait, buy and video options, and the three key
/// chests, and runs the first-visit tutorial.
/// </summary>
public class OakenPopover : Popover
{
	// Wheel
	public GameObject Panel;
	private bool panelChildShifted = false;
	public Animator oakenAnimator;
	public Material WheelBorderMaterial;
	public GameObject wheel;
	public AnimationCurve spinCompletedCurve;
	public float revolutions;
	public GameObject[] wheelSectionImages;
	public GameObject[] wheelKeysImages;
	public TextMeshProUGUI[] wheelKeyNumbers;
	public float[] wheelSectionAngles;
	public float smallInterval;
	public float bigInterval;
	public GameObject SpinButton;
	public GameObject blurObject;
	public ParticleSystem spinAvailableParticles;
	public ParticleSystem SpinClickedParticles;
	public GameObject BalanceGO;
	public TextMeshProUGUI keyNumberBalance;
	public GameObject keyImageBalance;
	public GameObject ParticlesBalance;
	public AnimationCurve KeyAnimOffsetCurve;
	public GameObject KeyParticles;
	public GameObject ParticlesSectionBig;
	public GameObject ParticlesSectionSmall;
	public GameObject ExplosionParticles;
	// Chest
	public GameObject WoodLockedSign;
	public GameObject WoodUnlockedSign;
	public ParticleSystem WoodReadyParticles;
	public GameObject SilverLockedSign;
	public GameObject SilverUnlockedSign;
	public ParticleSystem SilverReadyParticles;
	public GameObject GoldLockedSign;
	public GameObject GoldUnlockedSign;
	public ParticleSystem GoldReadyParticles;
	public GameObject Elements;
	public Text WinText;
	public Image ElementImage;
	public GameObject CoinsImage;
	public GameObject LivesImage;
	public GameObject InfiniteLivesImage;
	public GameObject SnowgiesImage;
	public GameObject SuperAimImage;
	public GameObject SunBlastImage;
	public GameObject BoostersPackImage;
	public GameObject FireballImage;
	public GameObject GrowingBallImage;
	public GameObject DoubleBallImage;
	public Transform ChestPivot;
	public GameObject WoodChest;
	public GameObject SilverChest;
	public GameObject GoldChest;
	private GameObject selectedChest;
	private Transform chestParent;
	public GameObject CollectButton;
	public AnimationCurve OpeningChestCurve;
	public GameObject OpenChestParticles;
	public GameObject ElementParticles;
	public TextMeshProUGUI ElementQuantityText;
	// Related to spin
	private bool spinAvailable = true;
	public float spinSpeedScale = 1f;
	public float maxSpinSpeed = 10f;
	// Tinting images while spin wheel
	public GameObject[] ObjectsToTint;
	public List<Image> ImagesToTint;
	private List<TextMeshProUGUI> TextsToTint;
	private bool tinted = false;
	// Wheel wait and buy spin
	public GameObject WaitElems;
	public GameObject VideoButton;
	public GameObject BuySpinButton;
	public Text TimerText;
	private Vector3 TimerTextPosition;
	public TextMeshProUGUI BuySpinText;
	public GameObject GemsBorder;
	public AnimationCurve GemsBorderAnimationCurve;
	private bool animatingGemsBorder = false;
	private int[] smallSectionsKeyNum;
	private bool animatingSpin = false;
	private bool openingChest = false;
	//Tutorial variables
	public GameObject oakenTutorial;
	public GameObject handPushParticles;
	public Text textTutorial;
	public Animator handAnimator;
	public OakenTutoAutoPos oakenTutoAutoPos;
	private Animator oakenTutoAnimator;
	private bool inTutorial = false;
	//Balance popovers
	public GameObject balance;
	private bool videoAvailable;

	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// The back key does nothing while the loading alert is showing.
			if(!UIController.Instance.alertsLoadingPopover.IsShowed)
			{
				HidePopover();
			}
		}
	}

	public override void SetTargetFrameRate()
	{
		FramerateLimiter.SetTargetFramerate(30);
	}

	public override void Show()
	{
		base.Show();

		spinAvailable = Singleton<WheelManager>.Instance.SpinAvailable;

		transform.localPosition = Vector3.zero;

		// Wide screens (16:9 is about 1.78) get a larger, lower panel. The same check scales the
		// section particles in SpinAnimation.
		if(Camera.main.aspect >= 1.7f)
		{
			Panel.transform.localScale = Vector3.one * 1.2f;
			Panel.transform.localPosition = new Vector3(0, -42f, 0);
			if(!panelChildShifted)
			{
				Panel.transform.GetChild(1).localPosition += new Vector3(0, 12f, 0);
				panelChildShifted = true;
			}
			Panel.transform.GetChild(2).localPosition = new Vector3(0, 7f, 60);
			WheelBorderMaterial.SetFloat("_MinY", 0f);
		}
		keyNumberBalance.text = Singleton<SaveManager>.Instance.User.Keys.ToString();

		TimerTextPosition = TimerText.gameObject.transform.parent.localPosition;

		BuildWheel();

		foreach(GameObject objTint in ObjectsToTint)
		{
			ImagesToTint.AddRange(objTint.GetComponentsInChildren<Image>().Except(ImagesToTint).ToArray());
		}
		TextsToTint = new List<TextMeshProUGUI>();
		foreach(GameObject objTint in ObjectsToTint)
		{
			TextsToTint.AddRange(objTint.GetComponentsInChildren<TextMeshProUGUI>());
		}

		// A WheelSpinTutorial value of 0 starts the spin tutorial. Once it is set, a
		// WheelChestTutorial value of 0 starts the chest part. inTutorial is set before the 0.5 s
		// delay, so closing and buying are already blocked during it.
		if(Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelSpinTutorial", 0) == 0)
		{
			inTutorial = true;
			Invoke("WheelSpinTutorial", 0.5f);
		}
		else if(Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelSpinTutorial", 0) != 0 &&
		        Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelChestTutorial", 0) == 0)
		{
			inTutorial = true;
			Invoke("WheelChestTutorial", 0.5f);
		}

		UpdateWheel(true, false);
		UpdateChests();
		StartCoroutine(CheckSpin());
		StartCoroutine(UpdateTimer());

		Messenger.AddListener("RefreshKeys", RefreshKeys);
	}

	private void WheelSpinTutorial()
	{
		inTutorial = true;
		oakenAnimator.SetTrigger("Intro");
		oakenTutoAnimator = oakenTutorial.GetComponent<Animator>();
		textTutorial.text = Singleton<Localization>.Instance.Get("oaken_tuto_1");
		oakenTutorial.SetActive(true);

		Singleton<FTUELogsManager>.Instance.LogFTUE("_wheel_tutorial_displayed", Level.Instance.SelectedLevel);
	}

	private void WheelChestTutorial()
	{
		inTutorial = true;
		oakenTutoAnimator = oakenTutorial.GetComponent<Animator>();
		textTutorial.text = Singleton<Localization>.Instance.Get("oaken_tuto_2");
		oakenTutorial.SetActive(true);
		oakenTutoAnimator.Play("ShowOakenTutorialPart2");
	}

	public void HidePopover()
	{
		// Closing is refused while a spin, a chest animation or the tutorial is running. The
		// RefreshKeys listener is removed only when the popover actually hides.
		if(animatingSpin || openingChest || inTutorial)
		{
			return;
		}

		Messenger.RemoveListener("RefreshKeys", RefreshKeys);

		UIController.PopoverAction(false, Hide, UISound.CANCEL);
	}

	private IEnumerator CheckSpin()
	{
		while(true)
		{
			yield return new WaitForSeconds(1);

			// Polls every second. The wheel display is updated only when availability flips, but
			// the video button is re-checked on every tick.
			bool newSpinAvailable = Singleton<WheelManager>.Instance.SpinAvailable;
			if(newSpinAvailable != spinAvailable)
			{
				spinAvailable = newSpinAvailable;
				UpdateWheel();
			}
			spinAvailable = newSpinAvailable;

			if(Singleton<AgeGate>.Instance.AgeGatePassed() &&
				Singleton<WheelManager>.Instance.CanWatchVideo &&
				!inTutorial && !spinAvailable &&
				Singleton<AdsManager>.Instance.IsVideoReady("WheelAttempt") && videoAvailable)
			{
				Singleton<AnalyticsManager>.Instance.AdAction(AnalyticsManager.AdActionType.offer_extended, "wheel_popover");
				VideoButton.SetActive(true);
			}
			else
			{
				VideoButton.SetActive(false);
			}
		}
	}

	#region Wheel
	private void BuildWheel()
	{
		wheelSections = new Dictionary<int, List<WheelSection>>();

		int[] keysDist = Singleton<WheelManager>.Instance.KeysDistribution.ToArray();
		smallSectionsKeyNum = keysDist.OrderBy(num => num).Reverse().Take(2).ToArray();
		// The two largest amounts go first because the first two sections use smallInterval.
		// Except also drops duplicates and every copy of the top two, so {1,2,2,5,10} becomes
		// {10,5,1,2} and builds only four sections. The angle, image and text arrays need at least
		// as many entries as this result.
		keysDist = smallSectionsKeyNum.Concat(keysDist.Except(smallSectionsKeyNum)).ToArray();

		for(int i = 0; i < keysDist.Length; ++i)
		{
			float interval = i < 2 ? smallInterval : bigInterval;
			WheelSection newWheelSec = new WheelSection(wheelSectionAngles [i], wheelSectionAngles [i] + interval, keysDist [i]);
			newWheelSec.keyImage = wheelKeysImages [i];
			newWheelSec.sectionImage = wheelSectionImages [i];
			newWheelSec.sectionText = wheelKeyNumbers [i];
			if(!wheelSections.ContainsKey(keysDist [i]))
			{
				wheelSections.Add(keysDist [i], new List<WheelSection>{ newWheelSec });
			}
			else
			{
				wheelSections [keysDist [i]].Add(newWheelSec);
			}

			newWheelSec.sectionText.text = keysDist [i].ToString();
		}

		BuySpinText.text = Singleton<InAppsManager>.Instance.GetVirtualInAppPrice("wheelSpin", false).ToString();
	}

	private WheelSection GetSectionFromKeyNum(int keyNum)
	{
		// numKeys must be an amount placed on the wheel, or the dictionary indexer throws
		// KeyNotFoundException. When several sections share an amount, one is picked at random.
		List<WheelSection> targetPossibleWheelSec = wheelSections [keyNum];
		WheelSection targetSection = targetPossibleWheelSec [Random.Range(0, targetPossibleWheelSec.Count)];

		return targetSection;
	}

	private void UpdateWheel(bool firstUpdate = false, bool forceBuySpin = false)
	{
		if(animatingSpin)
		{
			return;
		}

		// The first update after opening applies every state at once, with no fades.
		float animTime = firstUpdate ? 0 : 0.3f;

		TintImages(!spinAvailable, firstUpdate ? 0 : 0.5f);

		StartCoroutine(UpdateWaitElems(animTime, forceBuySpin));

		if(spinAvailable && !spinAvailableParticles.isPlaying)
		{
			Invoke("PlaySpinAvailableParticles", 0.1f);
		}

		if(spinAvailable && !SpinButton.activeSelf)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestLight);

			StartCoroutine(ShowCanvasGroup(SpinButton, true, animTime));
		}
		else if(!spinAvailable && SpinButton.activeSelf)
		{
			StartCoroutine(ShowCanvasGroup(SpinButton, false, animTime));
		}

		if(spinAvailable && !animatingGemsBorder)
		{
			StartCoroutine(AnimateGemsBorder());
		}

		if(firstUpdate)
		{
			firstUpdate = false;
		}
	}

	private void RefreshKeys()
	{
		keyNumberBalance.text = Singleton<SaveManager>.Instance.User.Keys.ToString();
	}

	private void PlaySpinAvailableParticles()
	{
		spinAvailableParticles.Play();
	}

	private IEnumerator UpdateWaitElems(float animTime = 0.3f, bool forceBuySpin = false)
	{
		if(!spinAvailable)
		{
			// The video button in CheckSpin stays hidden until this branch has run once since the
			// spin became unavailable.
			videoAvailable = true;
			if(Singleton<AgeGate>.Instance.AgeGatePassed() &&
				Singleton<WheelManager>.Instance.CanWatchVideo &&
				!inTutorial && !spinAvailable &&
				videoAvailable)
			{
				Singleton<AnalyticsManager>.Instance.AdAction(AnalyticsManager.AdActionType.trigger_achieved, "wheel_popover");
				if(Singleton<AdsManager>.Instance.IsVideoReady("WheelAttempt"))
				{
					VideoButton.SetActive(true);

					Singleton<AnalyticsManager>.Instance.AdAction(AnalyticsManager.AdActionType.offer_extended, "wheel_popover");
				}
			}
			else
			{
				VideoButton.SetActive(false);
			}

			// In the tutorial the buy button appears only when forced, as after collecting a
			// chest. While it is hidden, the timer sits 80 units lower.
			if(!inTutorial || forceBuySpin)
			{
				// Fades in only when the wait group is already showing. Otherwise the button
				// appears together with the group's own fade.
				if(WaitElems.activeSelf && !BuySpinButton.activeSelf)
				{
					StartCoroutine(ShowCanvasGroup(BuySpinButton, true, 0.3f));
				}
				else
				{
					BuySpinButton.SetActive(true);
				}
			}
			else
			{
				BuySpinButton.SetActive(false);
			}
				
			TimerText.gameObject.transform.parent.gameObject.SetActive(true);
			TimerText.gameObject.transform.parent.localPosition = !inTutorial || forceBuySpin ? TimerTextPosition : TimerTextPosition + new Vector3(0, -80, 0);
			if(TimerText.gameObject.activeSelf)
			{
				TimerText.text = Singleton<Localization>.Instance.Get("next_spin") + " " + Singleton<WheelManager>.Instance.SecondsForNextSpinFormatted();
			}
			if(!WaitElems.activeSelf)
			{
				StartCoroutine(ShowCanvasGroup(WaitElems, true, animTime));
			}

			if(!inTutorial)
				balance.SetActive(true);
		}
		else if(spinAvailable)
		{
			videoAvailable = false;
			if(WaitElems.activeSelf)
			{
				StartCoroutine(ShowCanvasGroup(WaitElems, false, animTime));
				balance.SetActive(false);

				// The buttons are switched off only after the group has faded, so they disappear
				// with it.
				yield return new WaitForSeconds(animTime);
			}
			VideoButton.SetActive(false);
			BuySpinButton.SetActive(false);
			TimerText.gameObject.transform.parent.gameObject.SetActive(false);
		}

		yield return null;
	}

	private IEnumerator ShowCanvasGroup(GameObject elem, bool show, float animTime = 0.3f)
	{
		// Elements without a CanvasGroup are left as they are, neither shown nor hidden.
		CanvasGroup canvasGroup = elem.GetComponent<CanvasGroup>();
		if(canvasGroup == null)
		{
			yield break;
		}

		if(show)
		{
			elem.SetActive(true);
		}

		float fromAlpha = show ? 0 : 1;
		float toAlpha = show ? 1 : 0;
		float timeAnimAcum = 0;

		while(timeAnimAcum <= animTime)
		{
			canvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, timeAnimAcum / animTime);

			timeAnimAcum += Time.deltaTime;
			yield return null;
		}

		canvasGroup.alpha = toAlpha;

		if(!show)
		{
			elem.SetActive(false);
		}
	}

	private IEnumerator UpdateTimer()
	{
		string nextSpinLocalization = Singleton<Localization>.Instance.Get("next_spin") + " ";

		while(true)
		{
			if(TimerText.gameObject.activeSelf)
			{
				TimerText.text = nextSpinLocalization + Singleton<WheelManager>.Instance.SecondsForNextSpinFormatted();
			}

			yield return new WaitForSeconds(0.5f);
		}
	}

	private IEnumerator AnimateGemsBorder()
	{
		animatingGemsBorder = true;

		while(true)
		{
			for(int i = 0; i < GemsBorder.transform.childCount; ++i)
			{
				GameObject child = GemsBorder.transform.GetChild(i).GetChild(0).gameObject;
				Image childImage = child.GetComponentInChildren<Image>();

				StartCoroutine(AnimateGemBorder(childImage));
				yield return new WaitForSeconds(0.05f);
			}

			// 1.5 s pause between sweeps. Each gem starts 0.05 s after the previous one.
			yield return new WaitForSeconds(3 / 2f);

			// Setting animatingGemsBorder to false stops the loop, but only after the current
			// sweep and pause end. The flag both marks the loop as running and asks it to stop.
			if(!animatingGemsBorder)
				yield break;
		}
	}

	private IEnumerator AnimateGemBorder(Image elem)
	{
		float animTime = 0.5f;
		float animTimeAcum = 0;

		while(animTimeAcum <= animTime)
		{
			elem.color = new Color(1, 1, 1, GemsBorderAnimationCurve.Evaluate(animTimeAcum / animTime));

			animTimeAcum += Time.deltaTime;
			yield return null;
		}

		elem.color = new Color(1, 1, 1, 0);
	}
	#endregion

	#region Tinting
	private void TintImages(bool tint, float animTime = 0.5f, GameObject excludeSection = null)
	{
		// The tinted flag makes repeated calls with the same value do nothing. This keeps each
		// multiply-by-gray paired with one multiply-by-two.
		if(tint && !tinted)
		{
			tinted = true;

			foreach(Image imgToTint in ImagesToTint)
			{
				if(excludeSection != imgToTint.transform.parent.gameObject)
				{
					StartCoroutine(TintImage(imgToTint, Color.gray, animTime));
				}
			}
			foreach(TextMeshProUGUI txtToTint in TextsToTint)
			{
				if(excludeSection != txtToTint.transform.parent.gameObject)
				{
					TintText(txtToTint, Color.gray);
				}
			}
		}
		else if(!tint && tinted)
		{
			tinted = false;

			foreach(Image imgToTint in ImagesToTint)
			{
				// Color.gray is 0.5 in each RGB channel, so doubling undoes one tint: 0.8 dims to
				// 0.4 and returns to 0.8. Any image that was not multiplied by gray exactly once
				// beforehand comes back brighter than it started.
				imgToTint.color *= 2f;
			}
			foreach(TextMeshProUGUI txtToTint in TextsToTint)
			{
				txtToTint.color = Color.white;
			}
		}
	}

	private IEnumerator TintImage(Image image, Color tintColor, float animTime)
	{
		// With no animation time the tint is applied in one step, as on the first update when the
		// popover opens.
		if(animTime == 0)
		{
			image.color = image.color * tintColor;
			yield break;
		}

		float animTimeAcum = 0;
		Color originalColor = image.color;

		while(animTimeAcum <= animTime)
		{
			image.color = Color.Lerp(originalColor, originalColor * tintColor, animTimeAcum / animTime);

			animTimeAcum += Time.deltaTime;
			yield return null;
		}

		image.color = originalColor * tintColor;
	}

	private void TintText(TextMeshProUGUI text, Color color)
	{
		text.color = color;
	}
	#endregion

	#region Spin
	public void Spin()
	{
		// A WheelSpinTutorial value of 1 during the tutorial means the chest step is running, so
		// the wheel cannot be spun again.
		if(inTutorial && Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelSpinTutorial", 0) == 1)
		{
			return;
		}

		if(!animatingSpin && Singleton<WheelManager>.Instance.SpinAvailable)
		{
			animatingSpin = true;
			// Stops the gem border loop after its current sweep.
			animatingGemsBorder = false;

			// WheelManager.Spin decides the key amount up front; the animation only shows it.
			StartCoroutine(SpinAnimation(Singleton<WheelManager>.Instance.Spin()));

			spinAvailableParticles.Stop();
			SpinClickedParticles.Play();

			StartCoroutine(ShowCanvasGroup(SpinButton, false, 0.3f));
			blurObject.SetActive(true);

			if(inTutorial)
			{
				oakenTutoAnimator.Play("HideOakenTutorialPart1");
				handAnimator.enabled = false;
				handPushParticles.SetActive(false);

				Singleton<FTUELogsManager>.Instance.LogFTUE("_wheel_tutorial_spin_pressed", Level.Instance.SelectedLevel);
			}
			else
			{
				oakenAnimator.SetTrigger("Spin");
			}
		}
	}

	private IEnumerator SpinAnimation(int numKeys)
	{
		if(numKeys == 0)
		{
			yield break;
		}
		WheelSection section = GetSectionFromKeyNum(numKeys);
		// A one-degree margin on each side keeps the pointer off the border. For example, a
		// section from 30 to 60 lands between 31 and 59, so every section must be wider than 2
		// degrees.
		float targetAngle = Random.Range(section.minAngle + 1f, section.maxAngle - 1f);

		SoundManager.Instance.PlayOneShot(SoundManager.Instance.spinWheel);

		// The wheel turns with negative z, so angles here are kept positive and negated when
		// applied.
		float angle = -wheel.transform.localRotation.eulerAngles.z;
		float initialAngle = angle;
		// Adds whole turns so the wheel spins several times before landing. The curve maps
		// progress from 0 to 1 onto this span.
		targetAngle = revolutions * 360 + targetAngle;
		float animTime = 3.615f;
		float animTimeAcum = 0;

		while(animTimeAcum <= animTime)
		{
			// The rotation is written before the new angle is computed, so each frame shows the
			// previous frame's angle. The assignment after the loop snaps to the exact target.
			wheel.transform.localRotation = Quaternion.Euler(0, 0, -angle);
			angle = initialAngle + (targetAngle - initialAngle) * spinCompletedCurve.Evaluate(animTimeAcum / animTime);

			animTimeAcum += Time.deltaTime;
			yield return null;
		}

		wheel.transform.localRotation = Quaternion.Euler(0, 0, -targetAngle);

		TintImages(true, 0.5f, section.keyImage.transform.parent.gameObject);

		SoundManager.Instance.PlayOneShot(SoundManager.Instance.spinWheelFinished);

		GameObject explosionParticles = Instantiate(ExplosionParticles);
		explosionParticles.transform.SetParent(section.sectionImage.transform.parent);
		explosionParticles.transform.localScale = Vector3.one;
		explosionParticles.transform.localPosition = section.keyImage.transform.localPosition;
		explosionParticles.transform.localRotation = section.keyImage.transform.rotation;

		yield return new WaitForSeconds(0.8f);
		GameObject sectionParticles = null;
		if(smallSectionsKeyNum.ToList().Contains(numKeys))
		{
			sectionParticles = Instantiate(ParticlesSectionSmall);
		}
		else
		{
			sectionParticles = Instantiate(ParticlesSectionBig);
		}
		sectionParticles.transform.SetParent(section.sectionImage.transform.parent);
		sectionParticles.transform.localScale = Camera.main.aspect >= 1.7f ? Vector3.one * 1.1f : Vector3.one;
		sectionParticles.transform.localPosition = Vector3.zero;
		sectionParticles.transform.localRotation = Quaternion.identity;

		yield return new WaitForSeconds(0.2f);

		// Caps the number of flying key clones by quality level, with at least one always flying.
		int animNumKeys = Mathf.Clamp(numKeys, 1, Singleton<AppConfig>.Instance.Quality == QualityLevel.HIGH ? 10 : 5);
		for(int i = 0; i < animNumKeys; ++i)
		{
			GameObject keyImage = Instantiate(section.keyImage, section.keyImage.transform.position, section.keyImage.transform.localRotation) as GameObject;
			// SetParent with false keeps the local values, so the world position and rotation are
			// set again afterwards.
			keyImage.transform.SetParent(section.keyImage.transform.parent.parent.parent, false);
			keyImage.transform.position = section.keyImage.transform.position;
			keyImage.transform.localScale = new Vector3(0.23f, 0.27f, 1);
			keyImage.transform.rotation = section.keyImage.transform.rotation;

			// Integer division: 12 keys on high quality fly as 10 clones that add 1 each, so the
			// running text shows 10 until the saved balance is written back later. Start delays
			// spread the clones over 1.5 s, e.g. 0, 0.15 … 1.35 s for ten.
			StartCoroutine(AnimateKey(keyImage, i * (1.5f / animNumKeys), numKeys / animNumKeys));
		}

		GameObject keyParticlesGO = Instantiate(KeyParticles);
		keyParticlesGO.transform.SetParent(section.keyImage.transform, false);
		keyParticlesGO.transform.localScale = new Vector3(0.55f, 0.55f, 1);

		yield return new WaitForSeconds(1.5f);

		StartCoroutine(AnimateBalance());

		// With ten clones the last one starts at 1.35 s and lands at 2.85 s. The text reset below
		// comes at 1.5 + 2.2 = 3.7 s, after every clone has added its share. Shorter waits would
		// let a late clone add on top of the true balance.
		yield return new WaitForSeconds(2.2f);

		// The winning section was left out of the gray tint so it could be highlighted. Dimming it
		// now puts it in line with the other images before the wheel is untinted.
		StartCoroutine(TintImage(section.sectionImage.GetComponent<Image>(), Color.gray, 0.35f));
		StartCoroutine(TintImage(section.keyImage.GetComponent<Image>(), Color.gray, 0.35f));
		TintText(section.sectionText, Color.gray);
		keyNumberBalance.text = Singleton<SaveManager>.Instance.User.Keys.ToString();

		yield return new WaitForSeconds(0.5f);

		if(inTutorial)
		{
			textTutorial.text = Singleton<Localization>.Instance.Get("oaken_tuto_2");
			oakenTutoAnimator.Play("ShowOakenTutorialPart2");
			oakenTutoAutoPos.ChangeTarget();
			handAnimator.enabled = true;

		}
		animatingSpin = false;
		UpdateWheel();
		UpdateChests();
		blurObject.SetActive(false);

		yield return new WaitForSeconds(1);

		// Effects are removed one second after the spin ends. Key clones remove themselves when
		// they land.
		Destroy(keyParticlesGO);
		Destroy(sectionParticles);
		Destroy(explosionParticles);
	}

	private IEnumerator AnimateKey(GameObject keyImage, float delaySeconds, int keysToSum)
	{
		yield return new WaitForSeconds(delaySeconds);

		float animTime = 1.5f;
		float animTimeAcum = 0;
		Vector3 originalPosition = keyImage.transform.position;
		Quaternion originalRotation = keyImage.transform.rotation;
		AnimationCurve animCurvePos = AnimationCurve.EaseInOut(0, 0, 1, 1);

		while(animTimeAcum <= animTime)
		{
			// Eased straight path toward the balance key, with the offset curve adding a vertical
			// arc.
			Vector3 newPos = originalPosition + (keyImageBalance.transform.position - originalPosition) * animCurvePos.Evaluate(animTimeAcum / animTime);
			newPos.y += KeyAnimOffsetCurve.Evaluate(animTimeAcum / animTime);

			keyImage.transform.position = newPos;
			keyImage.transform.rotation = Quaternion.Lerp(originalRotation, keyImageBalance.transform.rotation, animTimeAcum / animTime);

			animTimeAcum += Time.deltaTime;
			yield return null;
		}

		SoundManager.Instance.PlayOneShot(SoundManager.Instance.keysFlying);
		// Each landing key parses this text and adds its share, so it must hold a plain integer.
		keyNumberBalance.text = (int.Parse(keyNumberBalance.text) + keysToSum).ToString();
		Destroy(keyImage);
	}

	private IEnumerator AnimateBalance()
	{
		ParticlesBalance.SetActive(true);
		float animTimeAcum = 0;
		// The balance grows for 1.5 s, holds for 0.5 s and shrinks in 0.3 s. Its particles stop 2
		// s after that.
		while(animTimeAcum <= 1.5f)
		{
			BalanceGO.transform.localScale = Vector3.Lerp(Vector3.one, 1.2f * Vector3.one, animTimeAcum / 1.5f);

			animTimeAcum += Time.deltaTime;
			yield return null;
		}
		yield return new WaitForSeconds(0.5f);
		animTimeAcum = 0;
		while(animTimeAcum <= 0.3f)
		{
			BalanceGO.transform.localScale = Vector3.Lerp(1.2f * Vector3.one, Vector3.one, animTimeAcum / 0.3f);

			animTimeAcum += Time.deltaTime;
			yield return null;
		}
		BalanceGO.transform.localScale = Vector3.one;
		yield return new WaitForSeconds(2f);
		ParticlesBalance.SetActive(false);

	}
	#endregion

	#region Chest
	public void OpenChest(string chestKey)
	{
		// && binds tighter than ||, so during the tutorial only the silver chest can open.
		if(animatingSpin || openingChest || inTutorial && chestKey != "silver")
		{
			return;
		}

		// A null result means no chest opens. The tutorial step below still runs for silver either
		// way.
		WheelChestElem paid = Singleton<WheelManager>.Instance.OpenChest(chestKey);
		if(paid != null)
		{
			keyNumberBalance.text = Singleton<SaveManager>.Instance.User.Keys.ToString();
			StartCoroutine(OpenChestAnimation(chestKey, paid));
		}

		if(inTutorial && Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelSpinTutorial", 0) == 1 &&
			chestKey == "silver")
		{
			oakenTutoAnimator.Play("HideOakenTutorialPart2");
			handAnimator.enabled = false;
			handPushParticles.SetActive(false);

			Singleton<FTUELogsManager>.Instance.LogFTUE("_wheel_tutorial_chest_pressed", Level.Instance.SelectedLevel);
		}
	}

	private IEnumerator OpenChestAnimation(string chestKey, WheelChestElem elem)
	{
		balance.SetActive(false);

		openingChest = true;
		Elements.SetActive(true);

		if(elem.Elem == FrozenUserProperty.InfiniteLives)
		{
			WinText.text = Singleton<Localization>.Instance.Get("wheel_chest_text_infitine_lives").Replace("<quantity>", elem.Quantity.ToString());
		}
		else
		{
			WinText.text = Singleton<Localization>.Instance.Get("wheel_chest_text").Replace("<quantity>", elem.Quantity.ToString()).Replace("<element>", Singleton<Localization>.Instance.Get(elem.Elem.ToString().ToLower()));
		}

		ParticleSystem selectedParticles = WoodReadyParticles;
		selectedChest = WoodChest;
		// Any key other than silver or gold shows the wooden chest.
		if(chestKey == "silver")
		{
			selectedChest = SilverChest;
			selectedParticles = SilverReadyParticles;
		}
		else if(chestKey == "gold")
		{
			selectedChest = GoldChest;
			selectedParticles = GoldReadyParticles;
		}
		chestParent = selectedChest.transform.parent;
		// While open, the chest sits under ChestPivot and draws at sorting order 106.
		// CloseChestAnimation restores the parent and sets the order to 103.
		selectedChest.transform.SetParent(ChestPivot);
		selectedChest.GetComponent<Canvas>().sortingOrder = 106;
		selectedParticles.gameObject.SetActive(false);

		SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestFlying);

		float animAcum = 0;
		Image ElementsImage = Elements.GetComponent<Image>();
		RectTransform originalRt = selectedChest.GetComponent<RectTransform>();
		Vector2 originalSizeDelta = originalRt.sizeDelta;
		Vector3 originalAnchoredPosition3D = originalRt.anchoredPosition3D;
		while(animAcum <= 0.5f)
		{
			float animTimeCompleted = animAcum / 0.5f;
			Color tempColor = ElementsImage.color;
			tempColor.a = Mathf.Lerp(0, 0.6f, animTimeCompleted);
			ElementsImage.color = tempColor;
			Vector2 newSizeDelta = Vector2.Lerp(originalSizeDelta, Vector2.zero, animTimeCompleted);
			originalRt.sizeDelta = newSizeDelta;
			Vector3 newAnchoredPosition3D = Vector3.Lerp(originalAnchoredPosition3D, Vector2.zero, animTimeCompleted);
			newAnchoredPosition3D.y += OpeningChestCurve.Evaluate(animTimeCompleted) * 200;
			originalRt.anchoredPosition3D = newAnchoredPosition3D;

			animAcum += Time.deltaTime;
			yield return null;
		}
		originalRt.sizeDelta = Vector2.zero;
		originalRt.anchoredPosition3D = Vector3.zero;

		yield return new WaitForSeconds(0.2f);

		Animator selectedChestAnimator = selectedChest.gameObject.GetComponent<Animator>();
		selectedChestAnimator.Play("Open");

		SoundManager.Instance.PlayOneShot(SoundManager.Instance.openingChest);

		// Uses the first active ParticleSystem under the chest as the lock effect.
		ParticleSystem lockParticles = selectedChest.GetComponentInChildren<ParticleSystem>();
		lockParticles.Play();

		yield return new WaitForSeconds(1.5f);

		OpenChestParticles.SetActive(true);

		yield return new WaitForSeconds(0.5f);

		ElementParticles.SetActive(true);


		ElementQuantityText.text = elem.Quantity.ToString();
		CoinsImage.SetActive(elem.Elem == FrozenUserProperty.Coins);
		LivesImage.SetActive(elem.Elem == FrozenUserProperty.Lives);
		InfiniteLivesImage.SetActive(elem.Elem == FrozenUserProperty.InfiniteLives);
		SnowgiesImage.SetActive(elem.Elem == FrozenUserProperty.SnowgiesPowerUps);
		SuperAimImage.SetActive(elem.Elem == FrozenUserProperty.SuperAimPowerUps);
		SunBlastImage.SetActive(elem.Elem == FrozenUserProperty.SunBlastPowerUps);
		BoostersPackImage.SetActive(elem.Elem == FrozenUserProperty.BoostersPackPowerUps);
		FireballImage.SetActive(elem.Elem == FrozenUserProperty.FireballPowerUps || elem.Elem == FrozenUserProperty.FireballPreLevelPowerUps);
		GrowingBallImage.SetActive(elem.Elem == FrozenUserProperty.GrowingBallPreLevelPowerUps);
		DoubleBallImage.SetActive(elem.Elem == FrozenUserProperty.DoubleBallPreLevelPowerUps);

		if(elem.Elem == FrozenUserProperty.Lives && 
			((elem.Quantity + Singleton<LivesSystem>.Instance.Lives) > Singleton<LivesSystem>.Instance.MaxLives))
		{
			// Lives that would go past the cap are shown as coins, at the refill price per life,
			// using integer division. With a refill price of 90 and MaxLives 5 that is 18 coins a
			// life, so 3 lives show as 54 coins. Only the text and images change here.
			int quantity = elem.Quantity * (Singleton<AppConfig>.Instance.VirtualInApps ["refillLives"] / Singleton<LivesSystem>.Instance.MaxLives);
			WinText.text = Singleton<Localization>.Instance.Get("wheel_chest_text").Replace("<quantity>", quantity.ToString()).Replace("<element>", "Coins");
			CoinsImage.SetActive(true);
			LivesImage.SetActive(false);
			ElementQuantityText.text = quantity.ToString();
		}

		Animator prizeAnimator = ElementImage.GetComponent<Animator>();
		prizeAnimator.Play("Show");

		yield return new WaitForSeconds(0.6f);
		WinText.gameObject.SetActive(true);
		CollectButton.SetActive(true);
		lockParticles.Stop();
	}

	private IEnumerator CloseChestAnimation()
	{
		Animator prizeAnimator = ElementImage.GetComponent<Animator>();
		prizeAnimator.Play("Hide");

		selectedChest.transform.parent = chestParent;
		OpenChestParticles.SetActive(false);
		Animator selectedChestAnimator = selectedChest.gameObject.GetComponent<Animator>();
		selectedChestAnimator.Play("Close");
		WinText.gameObject.SetActive(false);


		float animAcum = 0;
		Image ElementsImage = Elements.GetComponent<Image>();
		RectTransform originalRt = selectedChest.GetComponent<RectTransform>();
		Vector2 originalSizeDelta = originalRt.sizeDelta;
		Vector3 originalAnchoredPosition3D = originalRt.anchoredPosition3D;
		ElementParticles.SetActive(false);
		while(animAcum <= 0.5f)
		{
			float animTimeCompleted = animAcum / 0.5f;
			Color tempColor = ElementsImage.color;
			tempColor.a = Mathf.Lerp(0.6f, 0, animTimeCompleted);
			ElementsImage.color = tempColor;
			originalRt.sizeDelta = Vector2.Lerp(originalSizeDelta, Vector2.zero, animTimeCompleted);
			originalRt.anchoredPosition3D = Vector3.Lerp(originalAnchoredPosition3D, Vector2.zero, animTimeCompleted);

			animAcum += Time.deltaTime;
			yield return null;
		}
		originalRt.sizeDelta = Vector2.zero;
		originalRt.anchoredPosition3D = Vector3.zero;
		selectedChest.GetComponent<Canvas>().sortingOrder = 103;
		ElementImage.transform.localPosition = Vector3.zero;
		ElementImage.transform.localScale = Vector3.zero;
		openingChest = false;
		Elements.SetActive(false);
		selectedChest = null;
		chestParent = null;

		balance.SetActive(true);

		UpdateChests();
	}

	private void UpdateChests()
	{
		WoodLockedSign.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<WheelManager>.Instance.WheelChests["wood"].KeysCost.ToString();
		WoodUnlockedSign.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<WheelManager>.Instance.WheelChests["wood"].KeysCost.ToString();
		SilverLockedSign.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<WheelManager>.Instance.WheelChests["silver"].KeysCost.ToString();
		SilverUnlockedSign.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<WheelManager>.Instance.WheelChests["silver"].KeysCost.ToString();
		GoldLockedSign.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<WheelManager>.Instance.WheelChests["gold"].KeysCost.ToString();
		GoldUnlockedSign.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<WheelManager>.Instance.WheelChests["gold"].KeysCost.ToString();

		WoodLockedSign.SetActive(!Singleton<WheelManager>.Instance.ChestCanBeOpened("wood"));
		WoodUnlockedSign.SetActive(Singleton<WheelManager>.Instance.ChestCanBeOpened("wood"));
		if(Singleton<WheelManager>.Instance.ChestCanBeOpened("wood"))
		{
			if(!WoodReadyParticles.gameObject.activeSelf)
			{
				WoodReadyParticles.gameObject.SetActive(true);
			}
		}
		else
		{
			WoodReadyParticles.gameObject.SetActive(false);
		}

		SilverLockedSign.SetActive(!Singleton<WheelManager>.Instance.ChestCanBeOpened("silver"));
		SilverUnlockedSign.SetActive(Singleton<WheelManager>.Instance.ChestCanBeOpened("silver"));
		if(Singleton<WheelManager>.Instance.ChestCanBeOpened("silver"))
		{
			if(!SilverReadyParticles.gameObject.activeSelf)
			{
				SilverReadyParticles.gameObject.SetActive(true);
			}
		}
		else
		{
			SilverReadyParticles.gameObject.SetActive(false);
		}

		GoldLockedSign.SetActive(!Singleton<WheelManager>.Instance.ChestCanBeOpened("gold"));
		GoldUnlockedSign.SetActive(Singleton<WheelManager>.Instance.ChestCanBeOpened("gold"));
		if(Singleton<WheelManager>.Instance.ChestCanBeOpened("gold"))
		{
			if(!GoldReadyParticles.gameObject.activeSelf)
			{
				GoldReadyParticles.gameObject.SetActive(true);
			}
		}
		else
		{
			GoldReadyParticles.gameObject.SetActive(false);
		}

		WoodReadyParticles.Play(true);
		SilverReadyParticles.Play(true);
		GoldReadyParticles.Play(true);
	}
	#endregion

	#region WaitBar
	public void BuySpin(string buy = "")
	{
		// Buying is ignored while a spin is already available or during the tutorial. The callback
		// runs once WheelManager grants the spin.
		if(inTutorial || Singleton<WheelManager>.Instance.SpinAvailable)
		{
			return;
		}

		SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiClick);

		Singleton<WheelManager>.Instance.BuySpin(() => {
			StartCoroutine(ActivateSpin());
		});
	}

	public void WatchVideo()
	{
		if(inTutorial)
		{
			return;
		}

		SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiClick);

		Singleton<WheelManager>.Instance.WatchVideo(() => {
			StartCoroutine(ActivateSpin());
		});

		// Logged on every press, before the video result is known.
		Singleton<AnalyticsManager>.Instance.AdAction(AnalyticsManager.AdActionType.offer_accepted, "wheel_popover");
	}

	private IEnumerator ActivateSpin()
	{
		// Set at once here instead of waiting for the one-second poll in CheckSpin. Once
		// WheelManager also reports a spin, the poll sees no change and does not call UpdateWheel
		// again.
		spinAvailable = true;

		TintImages(false);
		StartCoroutine(UpdateWaitElems());

		yield return new WaitForSeconds(0.2f);

		SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestLight);

		StartCoroutine(ShowCanvasGroup(SpinButton, true, 0.3f));
		SpinClickedParticles.Play();

		yield return new WaitForSeconds(0.4f);

		// A spin may have started during the 0.6 s of waits. If so, its own animation handles the
		// particles and the border.
		if(!animatingSpin)
		{
			spinAvailableParticles.Play();
			StartCoroutine(AnimateGemsBorder());
		}
	}
	#endregion

	public void Collect()
	{
		CollectButton.SetActive(false);
		StartCoroutine(CloseChestAnimation());
		// forceBuySpin shows the buy button even while the tutorial is still running.
		UpdateWheel(false, true);

		SoundManager.Instance.PlayOneShot(SoundManager.Instance.dailyRewardCollect);

		// Last step
		if(inTutorial)
		{
			Invoke("DelayedLastStepTutorial", 0.5f);
		}
	}

	private void DelayedLastStepTutorial()
	{
		textTutorial.text = Singleton<Localization>.Instance.Get("oaken_tuto_3");
		handAnimator.gameObject.SetActive(false);
		oakenTutoAnimator.Play("OpenOakenTutorial");
		// The tutorial ends here, so closing and the buy and video buttons work again.
		inTutorial = false;

		StartCoroutine(TouchListenerLastStepTutorial());

		balance.SetActive(true);
	}

	private IEnumerator TouchListenerLastStepTutorial()
	{
		while(true)
		{
			// The first press of the primary button anywhere hides the last tutorial message.
			if(Input.GetMouseButtonDown(0))
			{
				oakenTutoAnimator.Play("HideOakenTutorialPart1");
				yield break;
			}
			yield return null;
		}
	}

	private Dictionary<int, List<WheelSection>> wheelSections;
	/// <summary>
	/// One wheel slice: the rotation range in degrees that lands on it and the key amount it
	/// awards.
	/// </summary>
	private class WheelSection
	{
		public float	minAngle;
		public float	maxAngle;
		public int		numKeys;
		public GameObject keyImage;
		public GameObject sectionImage;
		public TextMeshProUGUI sectionText;

		public WheelSection(float minAngle, float maxAngle, int numKeys)
		{
			this.minAngle = minAngle;
			this.maxAngle = maxAngle;
			this.numKeys = numKeys;
		}
	}
}
