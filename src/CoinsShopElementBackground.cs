using UnityEngine;

/// <summary>
/// Rim sprites chosen in CoinsShopElement.ConfigElements by the pack's best value, offer or most
/// popular flag.
/// </summary>
[System.Serializable]
public class CoinsShopElementBackground {
	public Sprite bestValueBGSprite;
	public Sprite offerBGSprite;
	public Sprite mostPopular;
}
