using UnityEngine;

public class ClippingAndSaturationHelper : MonoBehaviour {

	public Vector2 clippingOffset;
	public Material material;

	// Update is called once per frame
	void Update ()
	{
		// Written each frame so the clipping offset can be animated.
		material.SetTextureOffset("_Clipping", clippingOffset);
	}
}
