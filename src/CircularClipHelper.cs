/*
 * Copies clipScale into the material's _ClippingScale every frame, so animating the field animates
 * the clip.
 */
using UnityEngine;

public class CircularClipHelper : MonoBehaviour 
{
    public float clipScale;

    public Material material;

	void Update () 
    {
        material.SetFloat("_ClippingScale", clipScale);
	}
}
