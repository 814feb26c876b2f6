using System;

namespace AdsMoPub
{
	/// <summary>
	/// One ad unit of the MoPub settings in AdsConfig.
	/// </summary>
	[Serializable]
	public class AdsMoPubAdConfig
	{
	}
}
