/*
 * Rebroadcasts each tap as "Tap" with its world point, or zero if no camera.
 */
using UnityEngine;

public class MapGesturesHandler : MonoBehaviour
{
    void OnTap(TapGesture gesture)
    {
        Messenger.Broadcast<Vector3>("Tap", Camera.main != null ? Camera.main.ScreenToWorldPoint(gesture.Position) : Vector3.zero);
    }
}
