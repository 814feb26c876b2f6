/*
 * A shockwave bomb collects IExplodeObject targets in objectsToDestroy through AddObject and
 * RemoveObject. ExplodeDelayed plays the sound and particles, then starts a countdown that
 * advances only while physics is unpaused. When the countdown ends, Explode disables the collider
 * and calls Explode on every collected object. A tenth of a second later it broadcasts
 * BombExploded and destroys itself. Deactivate instead cancels a bomb that has not started
 * exploding, unlighting its targets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Bomb : MonoBehaviour 
{
	[HideInInspector]
	public float radius;
	public GameObject explosionParticles;
	[HideInInspector]
	public Ball ball;

	private bool exploded = false;
	public bool IsExploding{ get; set; }

	private CircleCollider2D _collider;

	protected AudioClip explosionSound;

	[HideInInspector]
	public List<IExplodeObject> objectsToDestroy = new List<IExplodeObject>();

	void OnDrawGizmos()
	{
		// Drawing gizmos also copies the collider's radius into radius.
		radius = GetComponent<CircleCollider2D>().radius;
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, radius);
	}

	protected virtual void Start()
	{
		_collider = GetComponent<CircleCollider2D>();

		if((SoundManager.Instance.GameSounds != null))
		{
			explosionSound = SoundManager.Instance.GameSounds.shockWaveEffect;
		}

		ParticleSystem particle = GetComponentInChildren<ParticleSystem>();

		if(particle != null)
		{
			// Particle scale is radius/1.8, so a radius of 3.6 gives a scale of 2.
			particle.transform.localScale = Vector3.one * radius/1.8f;
		}
	}

	public void ExplodeDelayed(float delay)
	{
		// Start is called directly when no sound has been set yet, so a bomb told to explode
		// straight after Instantiate still gets its collider and sound.
		if(explosionSound == null) 
			Start();

		SoundManager.Instance.PlayOneShot(explosionSound);

		GameObject particles = (GameObject)Instantiate(explosionParticles, transform.position, explosionParticles.transform.rotation);
		particles.transform.localScale = Vector3.one * radius/1.8f;

		IsExploding = true;
		StartCoroutine(DelayedExplode(delay));
	}

	IEnumerator DelayedExplode(float delay)
	{
		float _t = 0f;

		while(_t < delay)
		{
			// Time accumulates only while physics is not paused, so a pause stretches the wait.
			if(!GameController.instance.PhysicsPaused)
				_t += Time.deltaTime;

			yield return null;
		}

		Explode();
	}

	public void Explode()
	{
		exploded = true;
		IsExploding = false;
	
		_collider.enabled = false;

		foreach(IExplodeObject obj in objectsToDestroy)
		{
			obj.Explode(this);
		}
		Invoke("SendBombExploded", 0.1f);
	}

	public void Deactivate()
	{
		if(!exploded && !IsExploding)
		{
			// The foreach casts each entry to IlluminableObject to clear its bomb highlight.
			foreach(IlluminableObject obj in objectsToDestroy)
			{
				obj.illuminatedByBomb = false;
				obj.Unilluminate();
			}

			objectsToDestroy.Clear();
			Messenger.Broadcast("BombDragFinished");
			Destroy(gameObject);
		}
	}

	public void AddObject(IExplodeObject explodeObject)
	{
		if(!exploded)
			objectsToDestroy.Add(explodeObject);
	}

	/// <summary>
	/// Adds are refused only after the explosion, but removals are also refused during the
	/// countdown, so the target list cannot shrink once ExplodeDelayed has run.
	/// </summary>
	public void RemoveObject(IExplodeObject explodeObject)
	{
		if(!exploded && !IsExploding)
			objectsToDestroy.Remove(explodeObject);
	}

	void SendBombExploded()
	{
		Messenger.Broadcast("BombExploded");
		Destroy(gameObject);
	}
}
