/*
 * Keeps a shape sprite hidden until the "StartAnimationEnded" message arrives, then fades it in,
 * and tracks the MortalObject colliders that overlap it until it is revealed. Initialize
 * subscribes to two messages, sets the shader's "_opacity" to 0, and may move and rescale the
 * object onto a weighted-random ShapeCandidate child. OnDestroy removes both subscriptions. The
 * trigger handlers and ObjectConverted keep objectsInFront up to date, and RevealEffect sets the
 * revealed flag that stops further additions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ShapeObject : MonoBehaviour {
	/// <summary>
	/// Holds the MortalObject colliders currently inside this trigger. Entries are added only
	/// before the reveal, but they are still removed on exit after it.
	/// </summary>
	[HideInInspector]
	public List<CollisionableObject> objectsInFront = new List<CollisionableObject>();
	public GameObject randomPositionsParent;
	public bool ShowEnterEffects = true;
	public Animator animator;

	private bool revealed;

	public void Initialize() {

		Messenger.AddListener("StartAnimationEnded", ShowShape);
		Messenger.AddListener<CollisionableObject,CollisionableObject>("ObjectConverted",ObjectConverted);

		//Hide the sprite
		GetComponentInChildren<Renderer>().material.SetFloat("_opacity",0);

		//Move the object to a random candidate position if needed
		if (randomPositionsParent.activeSelf) {
			ShapeCandidate[] candidates = GetComponentsInChildren<ShapeCandidate>();
			// The pick is weighted by each candidate's Weight. A null result leaves the position
			// and scale as they were.
			ShapeCandidate candidate = candidates.RandomWeighted(s => s.Weight);
			if (candidate != null) {
				transform.position = candidate.transform.position;
				transform.localScale = candidate.transform.localScale;
			}

		}
		
		// The candidate container is destroyed in both branches, after its positions have been
		// read.
		Destroy(randomPositionsParent);
	}

	void OnDestroy() {
		Messenger.RemoveListener("StartAnimationEnded", ShowShape);
		Messenger.RemoveListener<CollisionableObject,CollisionableObject>("ObjectConverted",ObjectConverted);
	}

	public void ObjectConverted(CollisionableObject oldCol, CollisionableObject newCol) {
		if (oldCol == null || newCol == null)
			return;
		// Swaps a converted object in place only when the old one was being tracked, and avoids
		// adding the new one twice.
		if (objectsInFront.Contains(oldCol)) {
			objectsInFront.Remove(oldCol);
			if (!objectsInFront.Contains(newCol))
				objectsInFront.Add(newCol);
		}
	}

	public virtual void OnTriggerEnter2D(Collider2D other) {
		CollisionableObject co = other.GetComponent<CollisionableObject>();
		if (!revealed && co != null && co is MortalObject && !objectsInFront.Contains(co))
			objectsInFront.Add(co);
	}

	public virtual void OnTriggerExit2D(Collider2D other) {

		CollisionableObject co = other.GetComponent<CollisionableObject>();
		if (co != null){
			if (objectsInFront.Contains(co))
				objectsInFront.Remove(co);
		}

	}

	void ShowShape() {
		// Unsubscribing here keeps a repeated StartAnimationEnded message from starting the fade a
		// second time.
		Messenger.RemoveListener("StartAnimationEnded", ShowShape);
		StartCoroutine(ShowShape_c());
	}

	IEnumerator ShowShape_c() {
		Renderer renderer = GetComponentInChildren<Renderer>();

		//Fade in sprite
		float totalTime = 0.5f;
		float timeAcum = 0;
		// With totalTime 0.5 and 0.1 s frames, opacity goes 0, 0.2, 0.4, 0.6, 0.8. The loop exits
		// before reaching 1, so the SetFloat after it sets full opacity.
		while (timeAcum < totalTime) {
			renderer.material.SetFloat("_opacity", (timeAcum / totalTime));
			timeAcum += Time.deltaTime;
			yield return null;
		}
		renderer.material.SetFloat("_opacity", 1);

		//Play animation and sound
		if (animator != null) {
			// ShowEnterEffects picks the glow clip and also decides whether the sound plays.
			if (ShowEnterEffects) {
				animator.Play("GlowEffect");
			} else {
				animator.Play("IdleGlow");
			}
		}
		if (ShowEnterEffects) {
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.shapeEffect);
		}

	}

	public virtual void RevealEffect () {
		if (animator != null)
			animator.Play("Completed");
		if (ShowEnterEffects) {
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.shapeFinalEffect);
		}
		revealed = true;
	}

}
