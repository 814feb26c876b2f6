/*
 * Writes clippingOffset into the material's _Clipping texture offset every frame, so moving the
 * field moves the clip.
 */
using UnityEngine;

public class ClippingAndSaturationHelper : MonoBehaviour 
{
    public Vector2 clippingOffset;

    public Material material;

    void Update () 
    {
        material.SetTextureOffset ("_Clipping", clippingOffset);
    }
}
