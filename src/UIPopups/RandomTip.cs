using System;

namespace UIPopups
{
	/// <summary>
	/// A loading-screen tip: its localization key and the segment and progress it needs (empty
	/// when it needs none).
	/// </summary>
	[Serializable]
	public class RandomTip
	{
		public string segment = string.Empty;
		public string progress = string.Empty;
		public string tip = string.Empty;
	}
}
