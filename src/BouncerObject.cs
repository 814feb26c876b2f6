using UnityEngine;
using System;

/// <summary>
/// Object that simulates an elastic surface like a trampoline, bounces a little harder than usual
/// </summary>
public class BouncerObject : UnbreakableObject {

	/// <summary>
	/// Static, so every bouncer without customSpeed shares this value.
	/// </summary>
	public static float bounceSpeed = 12;
	public bool customSpeed;
	public float timeToResetBounceSound = 1.5f;
	public Animator animator;
	public float customBounceSpeed = 12f;

	private int bouncerIndex = 0;
	private DateTime lastBouncerTime = DateTime.Now;
	private DateTime maxIndexBouncerTime = DateTime.Now;
	private float volumeScale = 1;

	#region Private methods
	protected override void GetHit()
	{
		animator.Play("Bounce", 0, 0);
		PlayBouncerSound();
	}
	#endregion

	#region GameMode overrides
	public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity,
		Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
	{
		float speedMultiplicator = 1;
		if(ball != null && ball.type == BallType.GUMMY)
		{
			speedMultiplicator = 2;
		}
		if(!customSpeed)
		{
			// Incoming speed is ignored: the ball leaves along the normal at a fixed speed,
			// doubled for gummy balls.
			velocityResult = collisionNormal * bounceSpeed * speedMultiplicator;
		}
		else
		{
			velocityResult = collisionNormal * customBounceSpeed * speedMultiplicator;
		}
		recalculatePrediction = true;
		return true;
	}

	public void PlayBouncerSound()
	{
		if(SoundManager.Instance.GameSounds == null)
			return;
		
		float timeSinceLastBouncer = (float)(DateTime.Now - lastBouncerTime).TotalSeconds;

		// && binds tighter than ||. The sequence restarts after a pause longer than
		// timeToResetBounceSound while on the last clip, or after a pause longer than twice that
		// at any clip.
		if(timeSinceLastBouncer > timeToResetBounceSound && bouncerIndex == SoundManager.Instance.GameSounds.bouncer.Count - 1 || 
		   timeSinceLastBouncer > 2 * timeToResetBounceSound)
		{
			ResetBouncerPitch();
		}
		
		if(bouncerIndex == SoundManager.Instance.GameSounds.bouncer.Count - 1)
		{
			// On the last clip the volume is 2.1 for two seconds after it was reached, then falls
			// to 0.1 by the fourth second.
			volumeScale = 2.1f - Mathf.Clamp((float)(DateTime.Now - maxIndexBouncerTime).TotalSeconds - 2, 0, 2);
		}
		else
		{
			volumeScale = 1;
		}
		
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.bouncer[bouncerIndex], volumeScale);
		
		if(bouncerIndex < SoundManager.Instance.GameSounds.bouncer.Count - 1)
		{
			bouncerIndex++;
			if(bouncerIndex == SoundManager.Instance.GameSounds.bouncer.Count - 1)
			{
				maxIndexBouncerTime = DateTime.Now;
			}
		}
		else if(bouncerIndex == SoundManager.Instance.GameSounds.bouncer.Count - 1)
		{
			// Hits more than 0.5 s apart on the last clip restart its loud window.
			if((DateTime.Now - lastBouncerTime).TotalSeconds > 0.5f)
			{
				maxIndexBouncerTime = DateTime.Now;
			}
		}
		
		lastBouncerTime = DateTime.Now;
	}
	
	public void ResetBouncerPitch()
	{
		bouncerIndex = 0;
	}
	#endregion
}
