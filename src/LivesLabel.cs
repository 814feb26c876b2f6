/*
 * Shows the player's lives count from LivesSystem in a TextMesh Pro label and redraws whenever
 * OnLivesUpdate fires. When lives are unlimited it switches to an infinity symbol and hides the
 * plus button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class LivesLabel : MonoBehaviour
{

	protected TextMeshProUGUI myLabel;
	public GameObject nextLiveInText;
	public GameObject infiniteSymbol;
	public GameObject plusBtn;

	void Awake ()
	{
		myLabel = GetComponent<TextMeshProUGUI>();
	}

	// Use this for initialization
	void Start ()
	{
		Singleton<LivesSystem>.Instance.OnLivesUpdate += UpdateText;
		// Draws once right after subscribing, so the label is filled before any update event
		// arrives.
		UpdateText();
	}

	void UpdateText()
	{
		myLabel.text = Singleton<LivesSystem>.Instance.Lives.ToString();
		if(infiniteSymbol != null)
		{
			myLabel.gameObject.SetActive(!Singleton<LivesSystem>.Instance.HasInfiteLives);
			infiniteSymbol.gameObject.SetActive(Singleton<LivesSystem>.Instance.HasInfiteLives);
		}

		if(plusBtn != null)
		{
			// The plus button appears only without unlimited lives, and then only if the age gate
			// is passed or lives are below the maximum; at 5 of 5 lives it shows only after the
			// age gate.
			plusBtn.SetActive(!Singleton<LivesSystem>.Instance.HasInfiteLives && (Singleton<AgeGate>.Instance.AgeGatePassed() || (Singleton<LivesSystem>.Instance.Lives != Singleton<LivesSystem>.Instance.MaxLives)));
		}
	}

	void OnDestroy()
	{
		if (Singleton<LivesSystem>.Instance != null)
		{
			Singleton<LivesSystem>.Instance.OnLivesUpdate -= UpdateText;
		}
	}
}
