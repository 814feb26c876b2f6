using System;

namespace AdsMoPub
{
	/// <summary>
	/// The Tapjoy mediation settings in AdsConfig.
	/// </summary>
	[Serializable]
	public class TapJoyConfig
	{
	}
}
