/*
 * Runs a hole's particle effects. Illuminate switches on the highlight effect and starts its
 * particles fast, then slows them linearly to normal speed over illuminationTime.
 */
using UnityEngine;
using System.Collections;

public class Hole : MonoBehaviour
{
	public GameObject particleEffect;
    public GameObject illuminatedEffect;
    public string id="id";

    public float illuminationTime = 0.6f;
    public float illuminationStartSpeed = 2f;

    public void PlayEffect()
    {
    }

    public void Illuminate()
    {
        // Coroutines cannot run on an inactive object, so illumination is skipped then.
        if (gameObject.activeInHierarchy)
        {
            illuminatedEffect.SetActive(true);
            StartCoroutine(IlluminateCoroutine());
        }
    }

    IEnumerator IlluminateCoroutine()
    {
        ParticleSystem particles = illuminatedEffect.GetComponent<ParticleSystem>();

        float time = 0;
        while(time < illuminationTime)
        {
            // With the defaults, speed goes from 2 toward 1 over 0.6 s, e.g. 1.5 at 0.3 s.
            particles.playbackSpeed = Mathf.Lerp(illuminationStartSpeed, 1, time / illuminationTime);

            yield return null;
            time += Time.deltaTime;
        }

        // The loop stops before reaching exactly 1, so the final speed is set here.
        particles.playbackSpeed = 1;
    }
}
