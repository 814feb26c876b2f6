using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lowers the coin price of the configured virtual in-apps for a player asked a price above their
/// coins again and again. Config: {"active": bool, "inApps": [id prefix, ...], "refusals": int,
/// "discounts": [percent, ...]}; null or inactive gives no discount. Each such ask counts (per
/// in-app, in PlayerPrefs) until "refusals" is reached; from then on the price drops by the first
/// percentage, and each discounted offer left unbought moves on to the next one (the last one
/// stays). Buying the in-app with coins bought for it starts the count again.
/// </summary>
public class DynamicDiscounts
{
	bool active;
	int refusals;
	List<int> discounts = new List<int>();
	List<string> inApps = new List<string>();
	string virtualInApp;
	int price;

	public DynamicDiscounts(Dictionary<string, object> config)
	{
		object value;
		if (config == null)
			return;
		active = config.TryGetValue("active", out value) && (bool)value;
		if (config.TryGetValue("refusals", out value))
			refusals = Convert.ToInt32(value);
		if (config.TryGetValue("discounts", out value))
			foreach (object discount in (List<object>)value)
				discounts.Add(Convert.ToInt32(discount));
		if (config.TryGetValue("inApps", out value))
			foreach (object id in (List<object>)value)
				inApps.Add(id.ToString());
	}

	static string Key(string virtualInApp)
	{
		return "DynamicDiscount_" + virtualInApp;
	}

	public bool ApplyDynamicDiscount(string virtualInApp, int price)
	{
		this.virtualInApp = virtualInApp;
		this.price = price;
		if (!active || discounts.Count == 0 || price <= Singleton<SaveManager>.Instance.User.Coins || !inApps.Exists(id => virtualInApp.StartsWith(id, StringComparison.Ordinal)))
			return false;
		int asked = PlayerPrefs.GetInt(Key(virtualInApp), 0);
		if (asked >= refusals)
			return true;
		PlayerPrefs.SetInt(Key(virtualInApp), asked + 1);
		return false;
	}

	/// <summary>
	/// The price given to the last ApplyDynamicDiscount that answered true, lowered by the current
	/// step's percentage (rounded down, at least 1 coin).
	/// </summary>
	public int CalculateDiscountedPrice()
	{
		int step = Mathf.Min(PlayerPrefs.GetInt(Key(virtualInApp), 0) - refusals, discounts.Count - 1);
		return Mathf.Max(1, price * (100 - discounts[step]) / 100);
	}

	public void RecordDiscountOffered(string virtualInApp, int price)
	{
		PlayerPrefs.SetInt(Key(virtualInApp), PlayerPrefs.GetInt(Key(virtualInApp), 0) + 1);
	}

	public void ResetDiscounts(string virtualInApp, int price)
	{
		PlayerPrefs.DeleteKey(Key(virtualInApp));
	}
}
