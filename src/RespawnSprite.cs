/*
 * Shows a respawn marker fully opaque, waits, and fades it out. It then moves the marker under a
 * pool transform, removes its renderer and deactivates the object.
 */
using UnityEngine;
using System.Collections;

public class RespawnSprite : MonoBehaviour {
	private Transform pool;
	private Renderer respawnRenderer;
	public int sortingOrder = 1;

	private void Start(){
		respawnRenderer = GetComponent<Renderer> ();
	}

	public void Respawn(float waitTime, float fadeTime, Transform pool){
		this.pool = pool;
		// Fetched again here so the renderer is set even if Respawn is called before Start has
		// run.
		respawnRenderer = GetComponent<Renderer> ();
		respawnRenderer.sortingOrder = sortingOrder;
		StartCoroutine (LightOffRespawn (waitTime, fadeTime));
	}

	private IEnumerator LightOffRespawn(float waitTime, float time){
		SpriteMeshRenderer spriteMeshRenderer = GetComponent<SpriteMeshRenderer>();
		float accum = 0;
		Color spriteColor = Color.white;
		// usamos color a no ser que mesh 
		if (respawnRenderer != null && respawnRenderer is SpriteRenderer) {
			((SpriteRenderer)respawnRenderer).color = Color.white;
		} else if(respawnRenderer is MeshRenderer){
			// Mesh-based sprites are tinted through SpriteMeshRenderer instead of a color
			// property.
			spriteMeshRenderer.tint = Color.white;
		}
		yield return new WaitForSeconds (waitTime);

		while (accum < time) {
			accum += Time.deltaTime;
			// Alpha equals the time left, so with a one-second fade it falls from 1 to 0.
			spriteColor.a = time - accum;
			if (respawnRenderer != null && respawnRenderer is SpriteRenderer) {
				((SpriteRenderer)respawnRenderer).color = spriteColor;
			} else if(respawnRenderer is MeshRenderer){
				spriteMeshRenderer.tint = spriteColor;
			}
			yield return null;
		}
		// The marker goes back under the pool and loses its rendering components before it is
		// switched off.
		transform.parent = pool;
		if( respawnRenderer is MeshRenderer){
			Destroy(gameObject.GetComponent<SpriteMeshRenderer>());
			Destroy(respawnRenderer);
			Destroy(gameObject.GetComponent<MeshFilter>());
		}
		Destroy (respawnRenderer);

		gameObject.SetActive (false);
	}
}
