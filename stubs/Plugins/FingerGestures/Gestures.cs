// Stand-in for the finger-gesture library: gesture and finger event data, and the ScreenRaycaster that finds the touched object.
using System.Collections.Generic;
using UnityEngine;

public enum GestureRecognitionState
{
	Began, InProgress, Ended
}

public class Gesture
{
	public Vector2 Position { get; internal set; }
	public Vector2 StartPosition { get; internal set; }
	public GameObject Selection { get; internal set; }
	public GestureRecognitionState State { get; internal set; }
	public List<FingerGestures.Finger> Fingers { get; internal set; }
}

public class TapGesture : Gesture
{
}

public class DragGesture : Gesture
{
	public Vector2 DeltaMove { get; internal set; }
}

public class LongPressGesture : Gesture
{
}

public class SwipeGesture : Gesture
{
}

public class PinchGesture : Gesture
{
}

public class PointCloudGesture : Gesture
{
}

public class FingerEvent
{
	public string Name { get; internal set; }
	public GameObject Selection { get; internal set; }
}

public class FingerDownEvent : FingerEvent
{
}

public class FingerUpEvent : FingerEvent
{
}

public class FingerHoverEvent : FingerEvent
{
}

public class FingerMotionEvent : FingerEvent
{
}

public class ScreenRaycaster : MonoBehaviour
{
	public Camera[] Cameras = new Camera[0];

	public GameObject Pick(Vector2 screenPosition)
	{
		foreach (Camera cam in Cameras.Length > 0 ? Cameras : new[] { Camera.main })
		{
			if (cam == null || !cam.isActiveAndEnabled)
				continue;
			// Only 2D colliders are found here, at the camera's depth; the library's raycaster
			// also casts rays against 3D colliders.
			Collider2D hit = Physics2D.OverlapPoint(cam.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, -cam.transform.position.z)));
			if (hit != null)
				return hit.gameObject;
		}
		return null;
	}
}
