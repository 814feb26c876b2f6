/*
 * Keeps a UI element over a world object each frame by turning the object's viewport position into
 * canvas units and writing it as the anchored position.
 */
using UnityEngine;

public class AnchorImagePosToObject : MonoBehaviour {

	public Transform anchor;

	private RectTransform _transform;
	private RectTransform _canvas;
	private Camera mainCamera;
	private Vector2 vector2;
	public bool undoTutorial;

	// Use this for initialization
	void Start () 
	{
		_transform = transform as RectTransform;
		_canvas = GetComponentInParent<Canvas>().transform as RectTransform;
		mainCamera = Camera.main;
	}

	// Update is called once per frame
	void Update () 
	{
		if (anchor != null) 
		{
			vector2.y = _canvas.rect.height;
			// With undoTutorial set, the width comes from the canvas height times a fixed factor
			// instead of from the canvas width.
			vector2.x = undoTutorial ? vector2.y * 1.778646f : _canvas.rect.width;
			
			// Viewport coordinates run from 0 to 1, so (0.5, 0.25) on a 1024 by 768 canvas gives
			// (512, 192).
			_transform.anchoredPosition = Vector2.Scale(mainCamera.WorldToViewportPoint(anchor.position), vector2);
		}
	}
}
