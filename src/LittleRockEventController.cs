/*
 * Moves the event character between pedestals. StartAnimation places it on the starting pedestal
 * and runs ProgressionAnimation. That may first lift the pedestal's gem into the character's palm
 * through GemTravel, with GemIntensity pulsing its material at the same time, and may then Jump to
 * the next pedestal. Every path ends by calling MoveIndicatorAnimationFinished on the event scene.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using ElmeNex;

public class LittleRockEventController : Event3DUserIndicator
{
	public Transform palmTransform;

	public Animator[] friends;

	public float gemUpHeight = 5f;
	public float gemUpDuration = 1f;
	public float gemDownDuration = 1f;
	public float handStayTime = 1f;
	public AnimationCurve gemUpCurve;
	public AnimationCurve gemDownCurve;
	public AnimationCurve gemIntensityCurve;
	public AudioClip collectGemAudioClip;

	Animator _animator;
	/// <summary>
	/// Gem taken from a pedestal; GemTravel parents it to the palm, and it is hidden late in the
	/// next Jump.
	/// </summary>
	GameObject handGem;

	void Start()
	{
		this._animator = GetComponent<Animator>();
	}
	public override void StartAnimation(EventPedestal fromPedestal, EventPedestal toPedestal)
	{
		// With no starting pedestal the character is snapped onto the target and the scene is told
		// at once, with no gem and no jump.
		if(fromPedestal == null)
		{
			this.transform.position = toPedestal.indicatorParent.position;
			this.transform.rotation = toPedestal.indicatorParent.rotation;
			this.eventScene.MoveIndicatorAnimationFinished(fromPedestal, toPedestal);
		}
		else
		{
			this.transform.position = fromPedestal.indicatorParent.position;
			this.transform.rotation = fromPedestal.indicatorParent.rotation;

			// The first deactivable element is the gem that GemTravel will pick up, so it is shown
			// before the animation starts.
			fromPedestal.deactivableElements[0].SetActive(true);

			if(!toPedestal.reachable)
			{
                // Moving to a lower pedestal number skips the gem, and an unreachable target skips
                // the jump, so the character may collect and then stay put.
                StartCoroutine(ProgressionAnimation(fromPedestal, toPedestal, false, toPedestal.number >= fromPedestal.number));
			}
			else
			{
				bool collectGem = toPedestal.number >= fromPedestal.number;

                StartCoroutine(ProgressionAnimation(fromPedestal, toPedestal, true, collectGem));
			}
		}
	}



	public override void ResumeAnimation(EventPedestal fromPedestal, EventPedestal toPedestal)
	{
		// Resuming never collects a gem and jumps only when the target is reachable.
		if(toPedestal.reachable)
		{
            StartCoroutine(ProgressionAnimation(fromPedestal, toPedestal, true, false));
		}
		else
		{
			this.eventScene.MoveIndicatorAnimationFinished(fromPedestal, toPedestal);
		}
	}

	IEnumerator ProgressionAnimation(EventPedestal fromPedestal, EventPedestal toPedestal, bool jump = true, bool collectGem = true)
	{
		if(collectGem)
		{
			yield return new WaitForSeconds(0.5f);

			this._animator.SetTrigger("TakeGem");
		
			yield return StartCoroutine(GemTravel(fromPedestal, toPedestal));
            	
			yield return new WaitForSeconds(handStayTime);
            this._animator.CrossFade("Take_Gem_Out", 0.2f);
            	
			yield return new WaitForSeconds(0.5f);
		}

		if(jump)
		{
			yield return new WaitForSeconds(.5f);
			
			yield return StartCoroutine(Jump(fromPedestal, toPedestal));
			
			yield return new WaitForSeconds(1f);
		}

		this.eventScene.MoveIndicatorAnimationFinished(fromPedestal, toPedestal);
	}

	IEnumerator GemTravel(EventPedestal fromPedestal, EventPedestal toPedestal)
	{
		// El espera a que el truco saque la mano...
		yield return new WaitForSeconds(0.85f);
        if (this.collectGemAudioClip != null)
            SoundManager.Instance.PlayOneShot(collectGemAudioClip);

        // Removing the gem from the list keeps it from being picked up again from this pedestal.
        this.handGem = fromPedestal.deactivableElements[0];
		fromPedestal.deactivableElements.Remove(this.handGem);
		this.handGem.GetComponent<Animator>().enabled = true;

		// El movimiento de la gema y su intensidad pulsante son independientes!

		StartCoroutine(GemIntensity());

		// El truco se sube, la gema va hacia arriba
		Vector3 initialPosition = this.handGem.transform.position;
		Vector3 finalPosition = this.handGem.transform.position + Vector3.up * gemUpHeight;
		float t = 0;
		float duration = this.gemUpDuration;
		while(t < 1)
		{
			this.handGem.transform.position = Vector3.Lerp(initialPosition, finalPosition, gemUpCurve.Evaluate(t));

			// t advances by frame time over duration, so the rise takes about gemUpDuration
			// seconds while gemUpCurve shapes its easing.
			t += Time.deltaTime / duration;

			yield return null;
		}

		// La gema vuelve a la mano
		initialPosition = this.handGem.transform.position;
		finalPosition = this.palmTransform.position;
		t = 0;
		duration = this.gemDownDuration;
		float height = 0.5f;
		while(t < 1)
		{
			// The curve is rebuilt every frame from the palm's current position, so the gem
			// follows the hand as it moves. Its control points sit 0.5 above the start and 0.5 to
			// the right of the palm.
			BezierCurve curve = new BezierCurve(null, initialPosition, initialPosition + Vector3.up * height, palmTransform.position + Vector3.right * height, palmTransform.position);

			this.handGem.transform.position = (Vector3)curve.GetPoint(gemDownCurve.Evaluate(t)) + palmTransform.position.z * Vector3.forward;

			t += Time.deltaTime / duration;

			yield return null;
		}

		// Snaps the gem to the palm in case the last frame stopped short, then parents it so it
		// moves with the hand.
		this.handGem.transform.position = palmTransform.position;
		this.handGem.transform.SetParent(palmTransform, true);
	}

	IEnumerator Jump(EventPedestal fromPedestal, EventPedestal toPedestal)
	{
		this._animator.SetTrigger("Jump");

		yield return new WaitForSeconds(0.3f);

		Vector3 initialPosition = this.transform.position;
		Vector3 finalPosition = toPedestal.indicatorParent.position;

		// Hop size scales with planar distance. A distance of 6 gives factor 2, so 0.8 s and
		// height 3.6. A distance of 1.5 falls to the minimums of 0.4 s and height 1.
		float distanceFactor = ((Vector2)(finalPosition - initialPosition)).magnitude / 3f;

		float t = 0;
		float duration = Mathf.Max(0.4f, (0.4f * distanceFactor));
		float height = Mathf.Max(1, 1.8f * distanceFactor);

		BezierCurve curve = new BezierCurve(null, initialPosition, initialPosition + Vector3.up * height, finalPosition + Vector3.up * height, finalPosition);

		Quaternion initialRotation = this.transform.rotation;
		Quaternion finalRotation = toPedestal.indicatorParent.rotation;

		while (t < 1)
		{
			// After 70 percent of the hop the carried gem is hidden.
			if(t > 0.7f && handGem != null && handGem.activeSelf)
			{
				handGem.SetActive(false);
			}

			this.transform.rotation = Quaternion.Lerp(initialRotation, finalRotation, t);
			this.transform.position = (Vector3)curve.GetPoint(t) + transform.position.z * Vector3.forward;

			t += Time.deltaTime / duration;

			yield return null;
		}
		
		this.transform.position = finalPosition;
    }


    IEnumerator GemIntensity()
	{
		if(this.handGem == null)
			yield break;

		float t = 0;
		// The pulse lasts as long as the time of the curve's last key.
		float duration = this.gemIntensityCurve.keys[this.gemIntensityCurve.keys.Length - 1].time;

		Renderer myRenderer = handGem.GetComponentInChildren<Renderer>();
		// A property block keeps the property changes on this gem.
		MaterialPropertyBlock block = new MaterialPropertyBlock();

		while (t < duration)
		{
			myRenderer.GetPropertyBlock(block);
			block.SetFloat("_matcapIntensity", gemIntensityCurve.Evaluate(t));
			block.SetColor("_ambient", Color.Lerp(Color.gray, Color.white, gemIntensityCurve.Evaluate(t)));
			myRenderer.SetPropertyBlock(block);

			t += Time.deltaTime;
			yield return null;
		}
	}


}
