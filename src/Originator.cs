using UnityEngine;

// Abstract Originator class.
// Stores some state that may change over time.
public abstract class Originator : MonoBehaviour {

	/// <summary>
	/// Subclasses that override Start or OnDestroy must call the base method. Otherwise the
	/// listener is never added or never removed.
	/// </summary>
	protected virtual void Start() {
		// Listen to the message that all objects should Save their state
		Messenger.AddListener<Caretaker>("SaveToMemento", OnSaveToMemento);
	}

	protected virtual void OnDestroy() {
		Messenger.RemoveListener<Caretaker> ("SaveToMemento", OnSaveToMemento);
	}

	// Saves the object's internal state into the caretaker
	protected abstract void OnSaveToMemento(Caretaker caretaker);

	// Loads the data back from the memento
	public abstract void RestoreFromMemento(Memento memento);

	/// <summary>
	/// Hiding sets alpha to zero instead of disabling renderers. For a CollisionableObject with a
	/// renderer set, only that renderer's hierarchy is searched. A MeshRenderer without a
	/// SpriteMeshRenderer is left as it is.
	/// </summary>
	public virtual void HideRenderers() {
		Renderer[] renderers = this is CollisionableObject && ((this as CollisionableObject).renderer != null) ? (this as CollisionableObject).renderer.GetComponentsInChildren<Renderer> () : gameObject.GetComponentsInChildren<Renderer> ();
		foreach (Renderer renderer in renderers) {
			if (renderer is SpriteRenderer) {

				Color renderColor = (renderer as SpriteRenderer).color;
				renderColor.a = 0.0f;
				(renderer as SpriteRenderer).color = renderColor;
			} else if (renderer is MeshRenderer) {

				SpriteMeshRenderer spriteRenderer = renderer.GetComponent<SpriteMeshRenderer> ();
				if (spriteRenderer != null) {
					Color renderColor = spriteRenderer.tint;
					renderColor.a = 0.0f;
					spriteRenderer.tint = renderColor;
				}
			}
		}

		// Particles are always taken from this whole object. Clear(true) also empties child
		// systems so no particles stay visible.
		ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem> ();
		foreach (ParticleSystem particle in particles) {
			particle.Stop ();
			particle.Clear (true);
		}
	}
	public virtual void ShowRenderers() {
		Renderer[] renderers = this is CollisionableObject && ((this as CollisionableObject).renderer != null) ? (this as CollisionableObject).renderer.GetComponentsInChildren<Renderer> () : gameObject.GetComponentsInChildren<Renderer> ();
		foreach (Renderer renderer in renderers) {
			// On a PortalObject only particle renderers are restored. On a TrollGem only renderers
			// on objects that carry a TrollGem are restored.
			if ((gameObject.GetComponent<PortalObject> () && !(renderer is ParticleSystemRenderer)) || (gameObject.GetComponent<TrollGem>() && !renderer.GetComponent<TrollGem>())) {
				continue;
			}
			if (renderer is SpriteRenderer) {

				Color renderColor = (renderer as SpriteRenderer).color;
				renderColor.a = 1.0f;
				(renderer as SpriteRenderer).color = renderColor;
			} else if (renderer is MeshRenderer) {

				SpriteMeshRenderer spriteRenderer = renderer.GetComponent<SpriteMeshRenderer> ();
				if (spriteRenderer != null) {
					Color renderColor = spriteRenderer.tint;
					renderColor.a = 1.0f;
					spriteRenderer.tint = renderColor;
				}
			}
		}

		ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem> ();
		foreach (ParticleSystem particle in particles) {
			particle.Play ();
		}
	}
}
