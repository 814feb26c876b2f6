/*
 * Makes a gem flash now and then. After a random start delay under one second, it rolls a chance
 * of frequency once a second, so 0.1 gives about one shine every ten seconds. Each shine sweeps
 * _shineOffset from 0 to 10 over duration seconds on the gem's own material copy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class TrollGemRandomShine : MonoBehaviour 
{
	Renderer myRenderer;

	public float frequency = 0.1f;
	public float duration = 0.6f;

	void Start()
	{
		myRenderer = GetComponent<Renderer>();
		myRenderer.material = new Material(myRenderer.sharedMaterial);
		InvokeRepeating("TryShine", Random.value, 1f);
	}

	void TryShine()
	{
		if(this.gameObject.activeInHierarchy && Random.value < frequency)
		{
			StopAllCoroutines();
			StartCoroutine(Shine());
		}
	}

	IEnumerator Shine()
	{
		float t = 0;
		
		while (t < 1)
		{
			myRenderer.material.SetFloat("_shineOffset", Mathf.Lerp(0, 10, t));
			
			t += Time.deltaTime / duration;
			
			yield return null;
		}
	}
}
