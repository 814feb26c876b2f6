/*
 * Drives a material used as a masked backdrop. SetConfiguration pushes a position, a shape texture
 * and a scale into the renderer's material, then shows or hides the mask through the main texture
 * scale. AnimateMask activates the object and fades the material colour's alpha, and any newer
 * fade cancels the one already running.
 */
using UnityEngine;

public class MaskedBackground : MonoBehaviour
{
    public enum MaskShape { CIRCLE, SQUARE };
    public Texture circleSprite;
    public Texture squareSprite;

    protected MeshRenderer _meshRenderer;

    public Color BackgroundColor
    {
        get { return MeshRenderer.material.color; }
        set { MeshRenderer.material.color = value; }
    }

    /// <summary>
    /// Fetches the MeshRenderer on first use and caches it, so every member here works even if it
    /// is called before any setup has run.
    /// </summary>
    MeshRenderer MeshRenderer
    {
        get
        {
            if (_meshRenderer == null)
            {
                _meshRenderer = GetComponent<MeshRenderer>();
            }

            return _meshRenderer;
        }
    }

    public void SetConfiguration(Vector3 position, MaskShape shape, Vector2 scale, bool show = true, bool worldPosition = true)
    {
        SetMaskPosition(position, worldPosition);

        MeshRenderer.material.mainTexture = shape == MaskShape.CIRCLE ? circleSprite : squareSprite;
        MeshRenderer.material.SetVector("_Scale", scale);

        if (show)
        {
            ShowMask();
        }
        else
        {
            HideMask();
        }
    }

    public void SetMaskPosition(Vector3 position, bool worldPosition = true)
    {
        if (worldPosition)
        {
            // World positions go through the main camera's viewport. The bounds passed pair the
            // viewport's 0..1 range with -aspect..aspect on x and -1..1 on y and z.
            MeshRenderer.material.SetVector("_Position", (Vector3)MathUtils.RemapVector(
                Camera.main.WorldToViewportPoint(position),
                new Vector3(0, 0, 0),
                new Vector3(1, 1, 1),
                new Vector3(-Camera.main.aspect, -1, -1),
                new Vector3(Camera.main.aspect, 1, 1)
            ));
        }
        else
        {
            MeshRenderer.material.SetVector("_Position", (Vector3)position);
        }
    }

    public void HideMask()
    {
        MeshRenderer.material.mainTextureScale = Vector2.zero;
    }

    public void ShowMask()
    {
        MeshRenderer.material.mainTextureScale = Vector2.one;
    }

    public void AnimateMask(float fromAlpha, float toAlpha, float animTime, System.Action callback = null)
    {
        // Stops every coroutine on this component, so an unfinished fade is dropped and its
        // callback never fires.
        StopAllCoroutines();
        StartCoroutine(AnimateMask_c(fromAlpha, toAlpha, animTime, callback));
    }

    System.Collections.IEnumerator AnimateMask_c(float fromAlpha, float toAlpha, float animTime, System.Action callback)
    {
        var elapsedTime = 0f;
        var startColor = BackgroundColor;

        // Alpha is set to fromAlpha before the object is activated, so the object never shows up
        // for a frame at its old alpha.
        startColor.a = fromAlpha;
        BackgroundColor = startColor;

        gameObject.SetActive(true);

        // If animTime is zero or negative, the loop is skipped: alpha stays at fromAlpha and the
        // callback runs at once.
        while (elapsedTime < animTime)
        {
            yield return null;

            var color = BackgroundColor;

            color.a = Mathf.Lerp(fromAlpha, toAlpha, elapsedTime / animTime);
            BackgroundColor = color;

            elapsedTime += Time.deltaTime;
        }

        if (callback != null)
        {
            callback();
        }
    }
}
