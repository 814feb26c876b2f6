/*
 * Makes a hole boundary play a bounce sound scaled by impact speed and panned by contact x, and
 * flash two shine sprites through their "_Amount" material property. Start sets that property to
 * zero on both renderers. Hit picks the volume and starts a fade-in, hold and fade-out coroutine,
 * unless a flash is already in its rising or holding phase.
 */
using UnityEngine;
using System.Collections;

public class HoleLimitObject : UnbreakableObject {
	public GameObject shine;
	public GameObject inverseShine;

	/// <summary>
	/// True only during the fade-in and the 0.2 s hold, so hits in that window start no second
	/// flash.
	/// </summary>
	bool animating;

	SpriteRenderer normalRenderer;
	SpriteRenderer inverseRenderer;

	/// <summary>
	/// One block is shared by both renderers; each write first reads that renderer's current block
	/// so its other properties are kept.
	/// </summary>
	MaterialPropertyBlock block;

	protected override void Start()
	{
		base.Start();

		normalRenderer = shine.GetComponent<SpriteRenderer>();
		inverseRenderer = inverseShine.GetComponent<SpriteRenderer>();

		block = new MaterialPropertyBlock();

		normalRenderer.GetPropertyBlock(block);
		block.SetFloat("_Amount", 0f);
		normalRenderer.SetPropertyBlock(block);

		inverseRenderer.GetPropertyBlock(block);
		block.SetFloat("_Amount", 0f);
		inverseRenderer.SetPropertyBlock(block);
	}

	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		// Passes 0 as hitPower, whatever the caller gave.
		base.Hit(ball, contactPoint, incomingVelocity, 0);

		float volume = 1f;
		// Speed bands: a magnitude of 10 fails the >16 and >12 tests and passes >8, giving 1.05;
		// any speed of 4 or less gives 0.8.
		if(incomingVelocity.magnitude > 16f)
			volume = 1.5f;
		
		else if(incomingVelocity.magnitude > 12f)
			volume = 1.25f;

		else if(incomingVelocity.magnitude > 8f)
			volume = 1.05f;
			
		else if(incomingVelocity.magnitude > 4f)
			volume = 0.9f;

		else
			volume = 0.8f;

		// Maps contact x from the span the left and right LevelLimitObject walls store onto
		// -0.5..0.5, so a hit midway between them pans to 0.
		SoundManager.Instance.PlayHoleBounceSound(volume, MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f));

		if(shine != null && !animating)
		{
			StartCoroutine(AnimateShine());
		}
	}

	IEnumerator AnimateShine()
	{
		this.animating = true;
		float animTime = 0.1f;
		float time = 0f;
		// Fade-in over 0.1 s takes the normal shine from 0 to 0.23 and the inverse one to 0.1. The
		// last frame can push time/animTime past 1, and Mathf.Lerp clamps that.
		while(time < animTime)
		{
			time += Time.deltaTime;
			block.Clear();
			this.normalRenderer.GetPropertyBlock(block);
			this.block.SetFloat("_Amount", Mathf.Lerp(0f, 0.23f, time / animTime));
			this.normalRenderer.SetPropertyBlock(block);

			this.inverseRenderer.GetPropertyBlock(block);
			this.block.SetFloat("_Amount", Mathf.Lerp(0f, 0.1f, time / animTime));
			this.inverseRenderer.SetPropertyBlock(block);
			yield return null;
		}


		yield return new WaitForSeconds(0.2f);
		// Cleared before the fade-out so a new hit can start another flash. That coroutine sets
		// the flag again, which ends this loop early.
		this.animating = false;
		
		animTime = 0.4f;
		time = 0f;
		while(time < animTime && !this.animating)
		{
			time += Time.deltaTime;
			block.Clear();
			this.normalRenderer.GetPropertyBlock(block);
			this.block.SetFloat("_Amount", Mathf.Lerp(0.23f, 0f, time / animTime));
			this.normalRenderer.SetPropertyBlock(block);

			this.inverseRenderer.GetPropertyBlock(block);
			this.block.SetFloat("_Amount", Mathf.Lerp(0.1f, 0f, time / animTime));
			this.inverseRenderer.SetPropertyBlock(block);
			yield return null;
		}
	}
}
