// Stand-in for the finger-gesture library: recognizers and finger event detectors, components that raise the global events and SendMessage to their GameObject.
using System.Collections.Generic;
using UnityEngine;
using Finger = FingerGestures.Finger;

public abstract class FGComponent : MonoBehaviour
{
	public ScreenRaycaster Raycaster;
	public bool UseSendMessage = true;

	void Update()
	{
		Step(FingerGestures.Instance.Poll());
	}

	protected abstract void Step(Finger[] fingers);

	protected GameObject Pick(Vector2 screenPosition)
	{
		if (Raycaster == null)
			Raycaster = GetComponent<ScreenRaycaster>();
		return Raycaster != null ? Raycaster.Pick(screenPosition) : null;
	}

	protected void Raise(FingerEvent e, string name, Finger f, GameObject selection)
	{
		e.Name = name;
		e.Selection = selection;
		FingerGestures.Fire(e);
		if (UseSendMessage)
			SendMessage(name, e, SendMessageOptions.DontRequireReceiver);
	}
}

public abstract class GestureRecognizer : FGComponent
{
	public float MoveTolerance = 10f;
	protected int tracked = -1;
	protected bool done;

	// Follows one finger from its press to its release; Track gets it each frame until it returns false.
	protected override void Step(Finger[] fingers)
	{
		// Only one finger is followed at a time here, so a second finger's press is ignored until
		// the first lifts; the library's recognizers can follow several gestures at once
		// (MaxSimultaneousGestures).
		if (tracked < 0)
		{
			foreach (Finger f in fingers)
				if (f.Phase == FingerGestures.FingerPhase.Begin)
				{
					tracked = f.Index;
					done = false;
					break;
				}
			if (tracked < 0)
				return;
		}
		if (!Track(fingers[tracked]))
			tracked = -1;
	}

	protected abstract bool Track(Finger f);

	protected bool Moved(Finger f)
	{
		return (f.Position - f.StartPosition).magnitude > MoveTolerance;
	}

	protected T Make<T>(Finger f) where T : Gesture, new()
	{
		return new T { Position = f.Position, StartPosition = f.StartPosition, Selection = Pick(f.StartPosition), Fingers = new List<Finger> { f } };
	}

	protected void Raise(string message, Gesture g)
	{
		FingerGestures.Fire(g);
		if (UseSendMessage)
			SendMessage(message, g, SendMessageOptions.DontRequireReceiver);
	}
}

public class TapRecognizer : GestureRecognizer
{
	public float MaxDuration = 0.5f;

	protected override bool Track(Finger f)
	{
		// Single taps only here; the library's TapRecognizer can also wait for several taps
		// (RequiredTaps).
		done |= Moved(f) || Time.unscaledTime - f.StartTime > MaxDuration;
		if (f.IsDown)
			return true;
		if (!done)
			Raise("OnTap", Make<TapGesture>(f));
		return false;
	}
}

public class LongPressRecognizer : GestureRecognizer
{
	public float Duration = 1f;

	protected override bool Track(Finger f)
	{
		if (!f.IsDown)
			return false;
		done |= Moved(f);
		if (!done && Time.unscaledTime - f.StartTime >= Duration)
		{
			done = true;
			Raise("OnLongPress", Make<LongPressGesture>(f));
		}
		return true;
	}
}

public class DragRecognizer : GestureRecognizer
{
	DragGesture gesture;

	protected override bool Track(Finger f)
	{
		if (gesture == null)
		{
			if (f.IsDown && Moved(f))
			{
				gesture = Make<DragGesture>(f);
				gesture.DeltaMove = f.Position - f.StartPosition;
				Raise("OnDrag", gesture);
			}
			return f.IsDown;
		}
		if (f.IsDown && f.Position == gesture.Position)
			return true;
		gesture.State = f.IsDown ? GestureRecognitionState.InProgress : GestureRecognitionState.Ended;
		gesture.DeltaMove = f.IsDown ? f.Position - gesture.Position : Vector2.zero;
		gesture.Position = f.Position;
		Raise("OnDrag", gesture);
		if (f.IsDown)
			return true;
		gesture = null;
		return false;
	}
}

public class FingerDownDetector : FGComponent
{
	protected override void Step(Finger[] fingers)
	{
		foreach (Finger f in fingers)
			if (f.Phase == FingerGestures.FingerPhase.Begin)
				Raise(new FingerDownEvent(), "OnFingerDown", f, Pick(f.Position));
	}
}

public class FingerUpDetector : FGComponent
{
	protected override void Step(Finger[] fingers)
	{
		foreach (Finger f in fingers)
			if (f.WasDown && !f.IsDown)
				Raise(new FingerUpEvent(), "OnFingerUp", f, Pick(f.Position));
	}
}
