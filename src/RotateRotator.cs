/*
 * Makes the cannon's first child follow a hand's local X each frame, turning it into a Z angle
 * between 60 and 120 degrees. FixToShot stops the following and eases the rotator to the nearest
 * of 70, 90 or 110 degrees.
 */
using UnityEngine;
using System.Collections;

public class RotateRotator : MonoBehaviour {
    public Transform hand;
    private Transform rotator;
    private float tmp;
    [System.NonSerialized]
    public float time;
    private float range;

    void Start()
    {
        // Needs GameController.instance and its cannon to exist when Start runs.
        rotator = GameController.instance.cannon.transform.GetChild(0);
        range = 2f / 15f;
        StartCoroutine(FollowHand());
    }

    IEnumerator FollowHand()
    {
        if (rotator != null)
        {
            while (true)
            {
                tmp = hand.localPosition.x;
                tmp += 2.5f;
                // Example: hand X of -2.5 gives 60°, and 1.25 gives 3.75 × 2/15 = 0.5, which is
                // 90°. An X of 5 gives 120°, and Lerp clamps anything beyond that range.
                rotator.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(60f, 120f, tmp * range));
                yield return null;
            }
        }
    }

    public void FixToShot()
    {
        StopAllCoroutines();
        float min = 70f;
        float center = 90f;
        float max = 110f;
        float angle = min;
        float distance = Mathf.Abs(rotator.localRotation.eulerAngles.z - min);
        if (distance > Mathf.Abs(rotator.localRotation.eulerAngles.z - center))
        {
            distance = Mathf.Abs(rotator.localRotation.eulerAngles.z - center);
            angle = center;
        }
        if (distance > Mathf.Abs(rotator.localRotation.eulerAngles.z - max))
        {
            angle = max;
        }
        StartCoroutine(MoveToAngle(angle));
    }

    IEnumerator MoveToAngle(float angle)
    {
        float accum = 0f;
        float origAngle = rotator.localRotation.eulerAngles.z;
        float progress = 0f;
        time = 1;
        // Speed is fixed at 50 degrees per second, so a 20-degree turn takes 20 × 0.8 / 40 = 0.4
        // s. A zero difference skips the loop and goes straight to the final snap.
        time = Mathf.Abs(rotator.localRotation.eulerAngles.z - angle) * 0.8f / 40f;
        while (accum < time)
        {
            accum += Time.deltaTime;
            progress = Mathf.Lerp(origAngle, angle, accum / time);
            rotator.localRotation = Quaternion.Euler(rotator.localRotation.eulerAngles.x, rotator.localRotation.eulerAngles.y, progress);
            yield return null;
        }
        // nos aseguramos
        rotator.localRotation = Quaternion.Euler(rotator.localRotation.eulerAngles.x, rotator.localRotation.eulerAngles.y, angle);
    }
}
