/*
 * Serializable data holders for shop UI: six sprite slots, and one offer entry's parent object and
 * texts.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CoinsShopElementIcon {
	public Sprite icon1;
	public Sprite icon2;
	public Sprite icon3;
	public Sprite icon4;
	public Sprite icon5;
	public Sprite icon6;
}

/// <summary>
/// Serializable, so Unity shows and saves these fields inside the owning component.
/// </summary>
[System.Serializable]
public class CoinsShopOfferElement {
	public GameObject parent;
	public Text upText;
	public Text downText;
	public Text oldPrice;
	public Text timerText;
}
