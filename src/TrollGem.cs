/*
 * A droppable gem that takes one of several colour variants by index: the main sprite, the lit
 * overlay sprite, the active collider and the splash colour. On bounces it fades its overlay in,
 * holds it, then fades it out. When it lands on a box bottom or enters a hole, it spawns coloured
 * splash particles and a score popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrollGem : DroppableObject
{
	/// <summary>
	/// Index is changed only by SetSprite and is 0 until then.
	/// </summary>
	public int Index{ get { return _index; } }

	public SpriteRenderer illuminatedSprite;
	/// <summary>
	/// The colors, illuminated, colliders and splashParticlesColors lists are all read with the
	/// same index. SetSprite checks the range only against colors.Count.
	/// </summary>
	public List<Sprite> colors;
	public List<Sprite> illuminated;
	public List<PolygonCollider2D> colliders;
	public List<Color> splashParticlesColors;
	public GameObject splashParticles;

	public AnimationCurve illuminateCurve;
	public AnimationCurve unilluminateCurve;
	/// <summary>
	/// These are the durations, in seconds, of the fade-in, hold and fade-out phases of
	/// IlluminateCoroutine.
	/// </summary>
	public float illuminateTime = 0.2f;
	public float stayIlluminatedTime = 1.5f;
	public float unilluminateTime = 0.3f;

	private int _index;

	/// <summary>
	/// The box-bottom splash and score are given at most once per gem, while the upward push is
	/// applied on every box-bottom contact.
	/// </summary>
	private bool snowgiesBoxScoreGiven = false;
	private bool inCoroutine = false;

	protected override void OnCollisionEnter2D (Collision2D collision)
	{
		base.OnCollisionEnter2D (collision);
		if (collision.collider.gameObject.CompareTag ("BoxBottom")) {
			GetComponent<Rigidbody2D> ().AddForce (Vector2.up * 1600f);
			if (!snowgiesBoxScoreGiven) {
				GameObject splashEffect = Instantiate (splashParticles) as GameObject;
				// The splash sits 0.25 above the first contact point and keeps the gem's own z.
				splashEffect.transform.position = new Vector3 (collision.contacts [0].point.x, collision.contacts [0].point.y + 0.25f, transform.position.z);
				ParticleSystem colorParticles = splashEffect.transform.FindChild ("Color").GetComponent<ParticleSystem> ();
				colorParticles.startColor = splashParticlesColors [Index];
				// The splash is parented to the box collider so it moves with it, and it is
				// destroyed after 10 seconds.
				splashEffect.transform.SetParent (collision.collider.transform);
				Destroy (splashEffect, 10f);

				int snowgiesPoints = (int)ScoreManager.GetDictionaryFromCategory(Category) ["dropSnowgiesPoints"];
				GameController.instance.scoreManager.ShowScore (splashEffect.transform.position, snowgiesPoints, false, false, colorParticles.startColor, false);
				snowgiesBoxScoreGiven = true;
			}
		}
	}

	public void SetSprite(int index){
		// An out-of-range index leaves everything unchanged, including Index.
		if (index < 0 || index >= colors.Count) {
			return;
		}
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer> ();
		if (spriteRenderer != null) {
			spriteRenderer.sprite = colors [index];
		}
		illuminatedSprite.sprite = illuminated [index];
		for (int i = 0; i< colliders.Count; i++) {
			// For example, index 2 with four colliders enables only colliders[2].
			colliders[i].enabled = (i == index);
			// Only the collider matching index is enabled, and _collider refers to that one.
			if (i == index)
				_collider = colliders [i];
		}
		this._index = index;

	}

	protected override void PlayBounceSound (Vector2 incomingVelocity)
	{
		// Bounces while a flash is running, or during the first ball, play no sound and start no
		// new flash.
		if (!inCoroutine && GameController.instance != null && !GameController.instance.firstBall) {
			base.PlayBounceSound (incomingVelocity);
			StartCoroutine (IlluminateCoroutine ());
		}
	}

	protected override void OnTriggerEnter2D (Collider2D other)
	{
		base.OnTriggerEnter2D (other);
		if (other.gameObject.CompareTag ("Hole")) {
			GameObject splashEffect = Instantiate (splashParticles) as GameObject;
			splashEffect.transform.position = new Vector3 (other.transform.position.x, other.transform.position.y + 0.25f, transform.position.z);
			ParticleSystem colorParticles = splashEffect.transform.FindChild ("Color").GetComponent<ParticleSystem> ();
			colorParticles.startColor = splashParticlesColors [Index];
			Destroy (splashEffect, 10f);

			int dropPoints = (int)ScoreManager.GetDictionaryFromCategory(Category) ["dropPoints"];
			// The hole splash is always spawned, but its score popup appears only when the quality
			// setting is above 1.
			if ((int)Singleton<AppConfig>.Instance.Quality > 1) 	
				GameController.instance.scoreManager.ShowScore (splashEffect.transform.position, dropPoints, false, false, colorParticles.startColor, false);
		}
	}

	IEnumerator IlluminateCoroutine ()
	{
		inCoroutine = true;
		// Starting from the current alpha lets a partly lit overlay resume part way through. With
		// alpha 0.5 and illuminateTime 0.2, elapsed starts at 0.1, so the fade-in lasts about 0.1
		// seconds more.
		float elapsedTime = illuminatedSprite.color.a * illuminateTime;
		while (elapsedTime <= illuminateTime) {
			Color color = illuminatedSprite.color;
			color.a = illuminateCurve.Evaluate (elapsedTime / illuminateTime);
			illuminatedSprite.color = color;
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		elapsedTime = 0f;
		// This is the hold phase: alpha is left as the fade-in ended.
		while (elapsedTime <= stayIlluminatedTime) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		elapsedTime = 0f;
		// The fade-out drives alpha from unilluminateCurve over unilluminateTime.
		while (elapsedTime <= unilluminateTime) {
			Color color = illuminatedSprite.color;
			color.a = unilluminateCurve.Evaluate (elapsedTime / unilluminateTime);
			illuminatedSprite.color = color;
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		inCoroutine = false;
	}
}
