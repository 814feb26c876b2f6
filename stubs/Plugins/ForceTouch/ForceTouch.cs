// Stand-in for the iOS force-touch native plugin: there is no pressure input here, so the event never fires.
using System;
using UnityEngine.Events;

namespace ElmeNex.Platform.iOS.ForceTouch
{
	public static class ForceTouch
	{
		[Serializable]
		public class ForceTouchInProgressEvent : UnityEvent<float, float, bool>
		{
		}

		public static ForceTouchInProgressEvent OnForceTouchInProgressEvent = new ForceTouchInProgressEvent();
	}
}
