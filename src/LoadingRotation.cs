using UnityEngine;

public class LoadingRotation : MonoBehaviour
{
    public float DegreesPerSecond = 180;

    private Transform _transform;

    private void Awake()
    {
        _transform = transform;
    }

    private void Update()
    {
        // Scaled by deltaTime so the speed does not depend on frame rate; 180 is half a turn per
        // second.
        _transform.Rotate(0, 0, DegreesPerSecond * Time.deltaTime);
    }
}
