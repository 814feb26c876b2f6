/*
 * Plays the end-of-level celebration once, starting from Start. It fades two stream materials in
 * and out, reveals and then hides a star through its mask offset, and fires an explosion. It then
 * broadcasts FinalPartyEnded and deactivates itself. Start takes per-renderer material instances
 * and the coroutine drives their shader floats frame by frame; OnDestroy destroys those instances.
 * If any of the three renderers is unassigned, the effect never starts.
 */
using System;
using UnityEngine;
using System.Collections;
using ElmeNex;

public class FinalParty : MonoBehaviour 
{
    /// <summary>
    /// These three fields are the durations, in seconds, of the three timed phases. The Range
    /// attributes limit them only in the Inspector.
    /// </summary>
    [Range(0.1f, 2f)]
    public float streamsAppearTime = 1f;
    [Range(0.1f, 4f)]
    public float streamsDisappearTime = 3f;
    [Range(0.1f, 2f)]
    public float starDisappearTime = 0.5f;

    public Renderer stream1;
    public Renderer stream2;
    public Renderer starRenderer;
    public ParticleSystem duststreamSparkles;
    public ParticleSystem snowflakeGrowing;
    public ParticleSystem SnowflakeSparkles;
    public ParticleSystem explosion;
    public ParticleSystem lightExplosion;
    public AnimationCurve streamsAppearCurve;
    public AnimationCurve starAppearCurve;
    public AnimationCurve starDisappearCurve;

	/// <summary>
	/// This is the wait after the star vanishes before FinalPartyEnded is broadcast. On weekend
	/// event levels, finishDelayEvents is used instead.
	/// </summary>
	public float finishDelay;
    public float finishDelayEvents = 0.8f;

    private Material stream1Material;
    private Material stream2Material;
    private Material starMaterial;

	// Use this for initialization
	void Start () 
    {
        if (stream1 != null)
        {
            // Reading .material gives this renderer its own material instance, and OnDestroy
            // destroys it.
            stream1Material = stream1.material;
        }
        if (stream2 != null)
        {
            stream2Material = stream2.material;
        }
        if (starRenderer != null)
        {
            starMaterial = starRenderer.material;
        }

        if (stream1Material != null && stream2Material != null && starMaterial != null)
        {
            StartCoroutine(StreamsEffect());
            // The star starts at mask offset 0.5. The second phase later drives it from 0.4 down
            // to 0.01.
            starMaterial.SetFloat("_MaskOffset", 0.5f);
        }
        else
        {
            Debug.LogError("Falta asignar alguna referencia.");
        }
	}

    IEnumerator StreamsEffect()
    {
        float accum = 0f;
        float progress = 0f;

        // Each phase turns elapsed time into a progress value from 0 to about 1. For example, with
        // streamsAppearTime 1 and 0.25 s elapsed, progress is 0.25, and the curve value at 0.25
        // picks a point between 0.5 and 0.11.
        while (accum <= streamsAppearTime)
        {
            accum += Time.deltaTime;
            progress = accum / streamsAppearTime;

            stream1Material.SetFloat("_Fading", Mathf.Lerp(0.5f, 0.11f, streamsAppearCurve.Evaluate(progress)));
            stream2Material.SetFloat("_Fading", Mathf.Lerp(0.5f, 0.11f, streamsAppearCurve.Evaluate(progress)));

            yield return null;
        }

        // Sparkle emission stops once the streams have appeared, and the fade-out phase restarts
        // its timer from zero.
        ParticleSystem.EmissionModule em = duststreamSparkles.emission;
        em.enabled = false;
        accum = 0f;

        while (accum <= streamsDisappearTime)
        {
            accum += Time.deltaTime;
            progress = accum / streamsDisappearTime;

            stream1Material.SetFloat("_Fading", Mathf.Lerp(-0.1f, -0.49f, streamsAppearCurve.Evaluate(progress)));
            stream2Material.SetFloat("_Fading", Mathf.Lerp(-0.1f, -0.49f, streamsAppearCurve.Evaluate(progress)));
            SnowflakeSparkles.Play();

            starMaterial.SetFloat("_MaskOffset", Mathf.Lerp(0.4f, 0.01f, starAppearCurve.Evaluate(progress)));

            yield return null;
        }

        yield return new WaitForSeconds(0.47f);
        accum = 0f;
        // At LOW quality the lighter explosion plays; any other value plays
        // the full explosion.
        if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW)
        {
            explosion.Play();
        }
        else
        {
            lightExplosion.Play();
        }

        while (accum <= starDisappearTime)
        {
            accum += Time.deltaTime;
            progress = accum / starDisappearTime;

            starMaterial.SetFloat("_MaskOffset", Mathf.Lerp(-0.06f, -0.5f, starDisappearCurve.Evaluate(progress)));

            yield return null;
        }

        if (Level.Instance.SelectedLevel.IsWeekendEvent)
        {
            yield return new WaitForSeconds(finishDelayEvents);
        }
        else
        {
            yield return new WaitForSeconds(finishDelay);
        }
        
        // The broadcast and deactivation end the effect. Start runs only once per object, so
        // nothing here restarts it.
        Messenger.Broadcast("FinalPartyEnded");
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Releases the material instances created in Start. A renderer that was unassigned leaves its
    /// field null and is skipped.
    /// </summary>
    void OnDestroy()
    {
        if (stream1Material != null)
        {
            Destroy(stream1Material);
        }
        if (stream2Material != null)
        {
            Destroy(stream2Material);
        }
        if (starMaterial != null)
        {
            Destroy(starMaterial);
        }
    }
}
