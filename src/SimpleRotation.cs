using UnityEngine;

public class SimpleRotation : MonoBehaviour
{
    public float speed = 1.0f;
    private Transform _transform;

    void Start()
    {
        _transform = this.transform;
    }

	void Update ()
	{
        // Spins around local Z at speed degrees per second, independent of frame rate.
        _transform.Rotate(0, 0, speed * Time.deltaTime);
	}
}
