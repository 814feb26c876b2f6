using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Elsa's animations that the game waits on: casting a power-up and the sneeze that covers the
/// holes.
/// </summary>
public class ElsaAnimationController : CharacterAnimationController
{
	public float powerUpDuration = 1.5f;

	/// <summary>
	/// After delay, fires the animator trigger and waits for the animation, played at speed, then
	/// calls callback.
	/// </summary>
	public IEnumerator DoPowerUp(string trigger, Action callback, float delay = 0f, float speed = 1f)
	{
		if (delay > 0f)
			yield return new WaitForSeconds(delay);

		_animator.speed = speed;
		_animator.SetTrigger(trigger);
		yield return new WaitForSeconds(powerUpDuration / speed);
		_animator.speed = 1f;

		if (callback != null)
			callback();
	}

	/// <summary>
	/// Plays the sneeze and calls onSneezed when it is over.
	/// </summary>
	public void SneezeHoles(Action onSneezed)
	{
		StartCoroutine(DoPowerUp("Sneeze", onSneezed));
	}
}
