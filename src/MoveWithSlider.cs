/*
 * Moves a UI element between its own starting anchors and the anchors of maxPos as a slider
 * changes. Start records both anchor pairs once, and Update interpolates between them every frame
 * by the slider's normalized value.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveWithSlider : MonoBehaviour {

    public Slider slider;
    public RectTransform maxPos;

    RectTransform rectTransform;
    Vector2 maxAnchorMax;
    Vector2 minAnchorMax;
    Vector2 maxAnchorMin;
    Vector2 minAnchorMin;

    // Use this for initialization
    void Start () {
        rectTransform = GetComponent<RectTransform>();
        minAnchorMax = rectTransform.anchorMax;
        minAnchorMin = rectTransform.anchorMin;

        maxAnchorMax = maxPos.anchorMax;
        maxAnchorMin = maxPos.anchorMin;

    }
	
	// Update is called once per frame
	void Update () {
        // normalizedValue runs from 0 to 1, so 0 keeps the start anchors, 1 uses maxPos's anchors,
        // and 0.5 lands halfway between them.
        rectTransform.anchorMax = Vector2.Lerp(minAnchorMax, maxAnchorMax, slider.normalizedValue);
        rectTransform.anchorMin = Vector2.Lerp(minAnchorMin, maxAnchorMin, slider.normalizedValue);
	}
}
