/*
 * Event argument carriers: one holds a UI input's sender, an optional target and a drag delta that
 * defaults to zero, and the other holds a single on/off flag for touches.
 */
using UnityEngine;

public class UIInputEventArgs : System.EventArgs {
	public GameObject sender;
	public GameObject target;
	public Vector2 dragDelta;
	public UIInputEventArgs(GameObject _sender, GameObject _target = null, Vector2 _dragDelta = new Vector2()) {
		sender = _sender;
		target = _target;
		dragDelta = _dragDelta;
	}
}

public class TouchesEnabledEventArgs : System.EventArgs {
	public bool enabled;
	
	public TouchesEnabledEventArgs(bool _enabled) {
		enabled = _enabled;
	}
}
