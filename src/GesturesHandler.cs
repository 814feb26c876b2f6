/*
 * Turns FingerGestures tap, drag, long-press and finger up/down callbacks into named Messenger
 * broadcasts for the game. Other code steers it through the Messenger listeners registered in
 * Start. EnableControl gates every broadcast, and FilterMessages sets a whitelist of message
 * names. BombDrag and BombDragFinished switch drags between moving a bomb and aiming, and
 * CannonLoseFocus suppresses shooting and aiming. Update records whether each new press began over
 * a UI object, so a tap on UI does not fire. Nothing is broadcast until EnableControl(true)
 * arrives, because _enabled starts false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class GesturesHandler : MonoBehaviour {
	private bool _dragging;
	private bool _draggingBomb;
	private bool _loseFocus;
	private bool _enabled;
	private bool _overGameObject;
	private List<string> allowedBroadcasts = new List<string>();
	
	// Use this for initialization
	void Start () {
		Messenger.AddListener("BombDrag", OnBombDrag);
		Messenger.AddListener("BombDragFinished", OnBombDragFinished);
		Messenger.AddListener<bool>("CannonLoseFocus", OnCannonLoseFocus);
		Messenger.AddListener<bool>("EnableControl", OnEnableControl);
		Messenger.AddListener<string[], bool>("FilterMessages", OnFilterMessages);
	}

	// Update is called once per frame
	void Update () {
		// This is sampled only when a press starts (mouse down, or the first touch beginning while
		// no drag is active). The value then holds for the whole gesture, so OnTap sees where the
		// press began.
		if ((Input.GetMouseButtonDown(0)) || (!_dragging && Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
		    _overGameObject = IsPointerOverGameObject();
	}

	private void OnDestroy() {
		Messenger.RemoveListener("BombDrag", OnBombDrag);
		Messenger.RemoveListener("BombDragFinished", OnBombDragFinished);
		Messenger.RemoveListener<bool>("CannonLoseFocus", OnCannonLoseFocus);
		Messenger.RemoveListener<bool>("EnableControl", OnEnableControl);
		Messenger.RemoveListener<string[], bool>("FilterMessages", OnFilterMessages);
	}

	private void OnBombDrag() {
		_draggingBomb = true;
	}

	private void OnBombDragFinished() {
		_draggingBomb = false;
	}

	private void OnCannonLoseFocus(bool loseFocus) {
		if (loseFocus)
			GameController.instance.cannon.drawer.Hide(false);
		else
			GameController.instance.cannon.drawer.DrawLong(GameController.instance.cannon.GetDrawLongData());

		// The trajectory drawing changes at once, but _loseFocus flips 0.1 s later. Taps and drags
		// that arrive in that window still follow the previous focus state.
		StartCoroutine(DelayedOnCannonLoseFocus(loseFocus));
	}

	private void OnEnableControl(bool enableControl) {
		_enabled = enableControl;
	}


	/// <summary>
	/// An empty array clears the whitelist, which lets every message through again. With replace
	/// false the names are appended, e.g. ["Tap"] then ["Shoot"] allows both.
	/// </summary>
	private void OnFilterMessages(string[] messages, bool replace) {
		if (messages.Length == 0)
			allowedBroadcasts.Clear();
		else {
			if (replace) allowedBroadcasts.Clear();
			allowedBroadcasts.AddRange(messages);
		}
	}

	private IEnumerator DelayedOnCannonLoseFocus(bool loseFocus) {
		yield return new WaitForSeconds(0.1f);
		_loseFocus = loseFocus;
	}

// TAP

	private void OnTap(TapGesture gesture) {
		// Tap is always sent, but Shoot is sent only when no drag is active, the press did not
		// start over UI and the cannon has focus.
		if (!_dragging && !_overGameObject && !_loseFocus)
			SendBroadcast("Shoot");
		SendBroadcast("Tap", Camera.main.ScreenToWorldPoint(gesture.Position));
		
	}

// DRAG

	private void OnDrag(DragGesture gesture) {
		// Screen-space movement since the last update, with z left at 0. Bomb drags send the
		// finger's world position instead.
		Vector3 direction = new Vector3(gesture.DeltaMove.x, gesture.DeltaMove.y);
		if (gesture.State == GestureRecognitionState.Began) {
			_dragging = true;
			if (_draggingBomb)
				SendBroadcast("BombMoved", Camera.main.ScreenToWorldPoint(gesture.Position));
			else if (!_loseFocus)
				SendBroadcast("FingerMoved", direction);
		}
		else if ((gesture.State == GestureRecognitionState.InProgress) && _dragging) {
			if (_draggingBomb)
				SendBroadcast("BombMoved", Camera.main.ScreenToWorldPoint(gesture.Position));
			else if (!_loseFocus)
				SendBroadcast("FingerMoved", direction);
		}
		// DragFinished is sent on every Ended state, even when no Began was seen.
		if (gesture.State == GestureRecognitionState.Ended) {
			_dragging = false;
			SendBroadcast("DragFinished");
		}
	}

// LONG PRESS

	private void OnLongPress(LongPressGesture gesture) {
		SendBroadcast("LongPress");
	}

// FINGERS

	private void OnFingerUp(FingerUpEvent e) {
		SendBroadcast("FingerUp");
	}

	private void OnFingerDown(FingerDownEvent e) {
		SendBroadcast("FingerDown");
	}
	private bool IsPointerOverGameObject() {
		bool result = false;
		
		if (EventSystem.current != null) {
			// A touch is queried by its fingerId, and -1 is the mouse pointer id when there is no
			// touch. Any selected UI object also counts as being over UI.
			int pointerId = Input.touchCount > 0 ? Input.GetTouch(0).fingerId : -1;
			result = EventSystem.current.IsPointerOverGameObject(pointerId) || EventSystem.current.currentSelectedGameObject != null;
		}
		return result;
	}

	private void SendBroadcast(string message) {
		SendBroadcast(message, null);
	}

	/// <summary>
	/// A null parameter broadcasts with no argument, otherwise the Vector3 is passed. With an empty
	/// whitelist every message passes, otherwise only the listed names do.
	/// </summary>
	private void SendBroadcast(string message, Vector3? parameter) {
		if (_enabled) {
			if (allowedBroadcasts.Count == 0)
				if (parameter == null)
					Messenger.Broadcast(message);
				else
					Messenger.Broadcast(message, parameter.Value);
			else if (allowedBroadcasts.Contains(message))
				if (parameter == null)
					Messenger.Broadcast(message);
				else
					Messenger.Broadcast(message, parameter.Value);
		}
	}
}
