using UnityEngine;
using UnityEngine.UI;

public class CrossPromoButton : MonoBehaviour {
	public int positionAmount;
	public int stretchAmount;
	public RectTransform top;
	public RectTransform left;
	public RectTransform bottom;
	public RectTransform fill;
	public GameObject promoButton;
	public GameObject messagesButton;

	void Start () {
		// Checked only once at Start, so a later settings change will not restore the button.
		if (!Singleton<AppConfig>.Instance.ShowXPromo) {
			promoButton.SetActive (false);
			messagesButton.GetComponent<RectTransform> ().anchoredPosition += Vector2.up * positionAmount;
			top.anchoredPosition += Vector2.up * positionAmount;
			// These three assign rather than add, replacing any editor-set offsets, x component
			// included.
			left.offsetMax = Vector2.up * positionAmount;
			bottom.offsetMax = Vector2.up * stretchAmount;
			fill.offsetMin = Vector2.up * stretchAmount;
		}
	}

}
