using System;
using System.Collections.Generic;

/// <summary>
/// One key chest of the reward wheel as the config sets it: {"keysCost": int, "prizes": {a
/// FrozenUserProperty name: quantity, ...}}. Opening it gives one of the prizes.
/// </summary>
public class WheelChest
{
	public int KeysCost;
	public Dictionary<FrozenUserProperty, int> Prizes = new Dictionary<FrozenUserProperty, int>();

	public WheelChest(Dictionary<string, object> config)
	{
		KeysCost = Convert.ToInt32(config["keysCost"]);
		foreach (KeyValuePair<string, object> prize in (Dictionary<string, object>)config["prizes"])
		{
			Prizes[(FrozenUserProperty)Enum.Parse(typeof(FrozenUserProperty), prize.Key)] = Convert.ToInt32(prize.Value);
		}
	}
}
