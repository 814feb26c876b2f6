using UnityEngine;

/// <summary>
/// Resize a mesh according to the height of the canvas' rectTransform
/// this is useful to have a mesh occupying the same area in screen
/// regardless of the screen resolution
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class CanvasMeshResizer : MonoBehaviour
{
	public float heightAtCorrectSize;

	private void Start()
	{
		RectTransform canvasRect = GetComponent<RectTransform>();
		// The scale grows linearly with the canvas height, e.g. at half of heightAtCorrectSize the
		// child gets half its starting x scale on every axis.
		transform.GetChild(0).localScale = Vector3.one * MathUtils.Remap(canvasRect.rect.height, 0, heightAtCorrectSize, 0, transform.GetChild(0).localScale.x);
	}
}
