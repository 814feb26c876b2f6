/*
 * Plays a one-shot end-of-level effect. Start takes the material instances of two stream renderers
 * and a star; only when all three exist does it start the StreamsEffect coroutine. The coroutine
 * fades the streams in, stops the dust sparkles, then fades the streams out while revealing the
 * star. After a pause it plays an explosion based on quality, hides the star, waits, then
 * broadcasts FinalPartyEnded and deactivates itself. OnDestroy frees the material instances.
 */
using System.Collections;
using UnityEngine;

public class FinalParty : MonoBehaviour
{
	public Renderer stream1;
	
	public Renderer stream2;
	
	public Renderer starRenderer;
	
	public ParticleSystem duststreamSparkles;
	
	public ParticleSystem snowflakeGrowing;
	
	public ParticleSystem SnowflakeSparkles;
	
	public ParticleSystem explosion;
	
	public ParticleSystem lightExplosion;
	
	[Range(0.1f, 2f)]
	public float streamsAppearTime = 1f;
	
	[Range(0.1f, 4f)]
	public float streamsDisappearTime = 3f;
	
	[Range(0.1f, 2f)]
	public float starDisappearTime = 0.5f;
	
	public AnimationCurve streamsAppearCurve;
	
	public AnimationCurve starAppearCurve;
	
	public AnimationCurve starDisappearCurve;
	
	public float finishDelay;
	
	public float finishDelayEvents = 0.8f;

	private Material stream1Material;
	
	private Material stream2Material;
	
	private Material starMaterial;
	
	private void Start()
	{
		if (stream1 != null)
		{
			// Renderer.material gives this renderer its own material copy, which is why OnDestroy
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
			starMaterial.SetFloat("_MaskOffset", 0.5f);
		}
		else
		{
			Debug.LogError("Falta asignar alguna referencia.");
		}
	}
	
	private IEnumerator StreamsEffect()
	{
		float accum = 0f;
		float progress = 0f;
		
		// The loop runs while accum is at most the duration. Example: 1 s at 0.02 s per frame
		// gives progress 0.2 after 10 frames; the last frame can push progress just past 1.
		while (accum <= streamsAppearTime)
		{
			accum += Time.deltaTime;
			progress = accum / streamsAppearTime;
			
			stream1Material.SetFloat("_Fading", Mathf.Lerp(0.5f, 0.11f, streamsAppearCurve.Evaluate(progress)));
			stream2Material.SetFloat("_Fading", Mathf.Lerp(0.5f, 0.11f, streamsAppearCurve.Evaluate(progress)));
			
			yield return null;
		}

		ParticleSystem.EmissionModule em = duststreamSparkles.emission;
		em.enabled = false;
		
		accum = 0f;
		
		while (accum <= streamsDisappearTime)
		{
			accum += Time.deltaTime;
			progress = accum / streamsDisappearTime;
			
			// The fade-out phase also evaluates streamsAppearCurve, over the range -0.1 to -0.49.
			stream1Material.SetFloat("_Fading", Mathf.Lerp(-0.1f, -0.49f, streamsAppearCurve.Evaluate(progress)));
			stream2Material.SetFloat("_Fading", Mathf.Lerp(-0.1f, -0.49f, streamsAppearCurve.Evaluate(progress)));

			// Play is called on every frame of this phase.
			SnowflakeSparkles.Play();
			
			starMaterial.SetFloat("_MaskOffset", Mathf.Lerp(0.4f, 0.01f, starAppearCurve.Evaluate(progress)));
			
			yield return null;
		}

		yield return new WaitForSeconds(0.47f);
		
		accum = 0f;

		// LIGHT quality swaps in the lighter explosion system.
		if (Singleton<AppConfig>.Instance.Quality != VectorArtQuality.LIGHT)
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
		
		// Weekend-event levels wait finishDelayEvents (0.8 s by default) instead of finishDelay.
		if (Level.Instance.SelectedLevel.IsWeekendEvent)
		{
			yield return new WaitForSeconds(finishDelayEvents);
		}
		else
		{
			yield return new WaitForSeconds(finishDelay);
		}
		
		// Listeners get the event before this object is deactivated.
		Messenger.Broadcast("FinalPartyEnded");
		gameObject.SetActive(false);
	}
	
	private void OnDestroy()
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
