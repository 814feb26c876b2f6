using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the user's coins, prefixed with the localized balance label when shop is set. The value is
/// polled every second.
/// </summary>
public class SimpleCoin : MonoBehaviour {

	public bool shop;
	// Private fields
	private Text _text;
	private int coinsShowed;
	private string yourBalance;

	void Awake() {
		_text = GetComponent<Text>();
	}
	
	void Start() {
		InvokeRepeating("UpdateCoins",1f,1f);
	}	

	void OnEnable() {
		if (Singleton<SaveManager>.Instance.User!=null) {
			yourBalance = Singleton<Localization>.Instance.Get("your_balance") + " ";
			coinsShowed = Singleton<SaveManager>.Instance.User.Coins;
			if (shop)
				_text.text = yourBalance + coinsShowed.ToString();
			else
				_text.text = coinsShowed.ToString();
		}
	}

	void UpdateCoins() {
		// The text is rewritten only when the balance changed, and never while User is null.
		if (Singleton<SaveManager>.Instance.User!=null && coinsShowed!=Singleton<SaveManager>.Instance.User.Coins) {
			coinsShowed = Singleton<SaveManager>.Instance.User.Coins;
			if (shop)
				_text.text = yourBalance + coinsShowed.ToString();
			else
				_text.text = coinsShowed.ToString();
		}
	}
}
