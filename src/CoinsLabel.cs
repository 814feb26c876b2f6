using UnityEngine;
using System.Collections;
using TMPro;

public class CoinsLabel : MonoBehaviour {
	public TextMeshProUGUI coinsNumber;

	private void Start() {
		Messenger.AddListener("CoinsUpdated", OnCoinsUpdated);

		coinsNumber.text = Singleton<SaveManager>.Instance.User.Coins.ToString();
	}

	private void OnDestroy() {
		Messenger.RemoveListener("CoinsUpdated", OnCoinsUpdated);
	}

	private void OnCoinsUpdated() {
		// Stops any running count so the new one starts from the number currently shown.
		StopAllCoroutines();
		StartCoroutine(AnimateCoinsNumber(Singleton<SaveManager>.Instance.User.Coins));
	}

	private IEnumerator AnimateCoinsNumber(int target) {
		// The label must hold a plain integer here; a formatted number would make the parse throw.
		int current = int.Parse(coinsNumber.text);
		
		// Only increases count up, over 0.8 s; decreases and equal values jump straight to the
		// target.
		if(target - current > 0) {
			float accum = 0f;
			while(accum < 0.8f) {
				coinsNumber.text = ((int)(current + (accum / 0.8f) * (target - current))).ToString();
				accum += Time.deltaTime;
				yield return null;
			}
		}
		coinsNumber.text = target.ToString();
	}
}
