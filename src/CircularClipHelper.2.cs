using UnityEngine;

public class CircularClipHelper : MonoBehaviour {

	public float clipScale;
	public Material material;

	// Update is called once per frame
	void Update ()
	{
		// Pushed every frame, so changes to clipScale show up at once.
		material.SetFloat("_ClippingScale", clipScale);
	}
}
