/*
 * Base behaviour for clickable map objects. On mouse release it ignores clicks over UI, then casts
 * a ray under the pointer and calls OnClick on the interactable MapButton whose anchor point is
 * nearest on screen. Subclasses override OnMapDragged, which receives "CameraDrag" messages unless
 * quality is low, and OnClick.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MapButton : MonoBehaviour {

	protected bool interactable = false;

    private float timeStamp = 0;

	protected virtual void Start() {
        //info: if quality is equal low, drag functionality is removed
        if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW) {
            Messenger.AddListener ("CameraDrag", OnMapDragged);
        }
	}

	protected virtual void OnDestroy() {
        Messenger.RemoveListener ("CameraDrag", OnMapDragged);
	}

	protected virtual void OnMapDragged() {
	}

    void OnMouseDown ()
    {
        // The press time is stored so the release can reject presses held 0.8 seconds or longer.
        timeStamp = Time.unscaledTime;
    }
    
    void OnMouseUpAsButton () {
        if (EventSystem.current != null)
        {
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, raycastResults);
            foreach (var r in raycastResults)
            {
                if (r.gameObject.layer == LayerMask.NameToLayer("UI"))
                    return;
            }
            // A click is handled only when the camera is not dragging and menuShowed is true.
            if (!MapDragLinear.Instance.drag && MenuController.menuShowed && Time.unscaledTime - timeStamp < 0.8f)
            {
                RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(pointerData.position));
                var btns = new Dictionary<MapButton, float>();
                foreach (RaycastHit hit in hits)
                {
                    var btn = hit.collider.GetComponent<MapButton>();
                    if (btn != null && btn.interactable)
                    {
                        // The distance is taken from a point 0.8 units above the button, projected
                        // to the screen.
                        var screenPos = (Vector2)(Camera.main.WorldToScreenPoint(btn.transform.position + Vector3.up * 0.8f));
                        btns[btn] = (screenPos - pointerData.position).magnitude;
                    }
                }
                // The search starts with this button, or null if it is not interactable, at
                // distance Screen.width. Any hit button replaces a null key; otherwise only a
                // closer one does. For example, this at 1080 loses to a hit at 40 pixels.
                var closest = new KeyValuePair<MapButton, float>(interactable ? this : null, Screen.width);
                foreach (var btn in btns)
                {
                    if (closest.Key == null || btn.Value < closest.Value)
                        closest = btn;
                }
                if (closest.Key != null)
                {
                    closest.Key.OnClick();
                }
            }
        }
    }

	/// <summary>
	/// The base returns false while blockMapButtons is set, unless ignoreBlock is true.
	/// </summary>
	public virtual bool OnClick(bool ignoreBlock = false) {
        if(MapController.blockMapButtons && !ignoreBlock)
            return false;
		return true;
	}
}
