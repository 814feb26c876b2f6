using UnityEngine;
using System.Collections;

/// <summary>
/// Fades a LensFlare's brightness to zero. It needs both a LensFlare and an Animator on the same
/// object.
/// </summary>
public class SummerFlare : MonoBehaviour
{
    LensFlare lensFlare;
    Animator lensFlareAnimator;

    public float initialDelay = 1;
    public float duration = 2;

    private void Reset()
    {
        initialDelay = 1;
        duration = 2;
    }

    public void LightOff()
    {
        lensFlare = GetComponent<LensFlare>();
        if (lensFlare != null)
        {
            lensFlareAnimator = GetComponent<Animator>();
            if (lensFlareAnimator != null)
            {
                StartCoroutine(LightOffC());
            }
            else
            {
                Debug.LogWarning("SummerFlare: lensFlareAnimator is null");
            }
        } else
        {
            Debug.LogWarning("SummerFlare: lensFlare is null");
        }
    }

    IEnumerator LightOffC()
    {
        float accum = 0f;
        float durationPercent = 1f/duration;

        // The animator is disabled first so that it no longer drives the flare during the fade.
        lensFlareAnimator.enabled = false;

        yield return new WaitForSeconds(initialDelay);

        // Brightness is read after the delay, so any change made during the delay becomes the
        // starting value.
        float origBrightness = lensFlare.brightness;

        while (accum < duration)
        {
            accum += Time.deltaTime;
            // With a duration of 2, an accum of 1 gives half the original brightness.
            lensFlare.brightness = Mathf.Lerp(origBrightness, 0, accum * durationPercent);
            yield return null;
        }

        lensFlare.brightness = 0;
    }
}
