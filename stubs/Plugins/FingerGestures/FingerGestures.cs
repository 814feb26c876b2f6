// Stand-in for the finger-gesture library: FingerGestures, which polls Input once a frame (touches, else the mouse as finger 0) and raises the global events.
using System;
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
	public enum FingerPhase
	{
		None, Begin, Moving, Stationary
	}

	public class Finger
	{
		public int Index { get; internal set; }
		public bool IsDown { get; internal set; }
		public bool WasDown { get; internal set; }
		public FingerPhase Phase { get; internal set; }
		public Vector2 Position { get; internal set; }
		public Vector2 StartPosition { get; internal set; }
		public Vector2 PreviousPosition { get; internal set; }
		public float StartTime { get; internal set; }
	}

	public const int MaxFingers = 5;
	public static event Action<Gesture> OnGestureEvent;
	public static event Action<FingerEvent> OnFingerEvent;
	static FingerGestures instance;
	readonly Finger[] fingers = new Finger[MaxFingers];
	int polled = -1;
	bool touched;

	public static FingerGestures Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<FingerGestures>();
				if (instance == null)
				{
					instance = new GameObject("FingerGestures").AddComponent<FingerGestures>();
					DontDestroyOnLoad(instance.gameObject);
				}
			}
			return instance;
		}
	}

	internal static void Fire(Gesture gesture)
	{
		if (OnGestureEvent != null)
			OnGestureEvent(gesture);
	}

	internal static void Fire(FingerEvent e)
	{
		if (OnFingerEvent != null)
			OnFingerEvent(e);
	}

	void Update()
	{
		Poll();
	}

	internal Finger[] Poll()
	{
		if (polled == Time.frameCount)
			return fingers;
		polled = Time.frameCount;
		bool[] down = new bool[MaxFingers];
		Vector2[] pos = new Vector2[MaxFingers];
		for (int i = 0; i < MaxFingers; i++)
		{
			if (fingers[i] == null)
				fingers[i] = new Finger { Index = i };
			pos[i] = fingers[i].Position;
		}
		// A frame after the last touch lifts keeps the touch positions, so the lift is not read at the mouse position.
		if (Input.touchCount > 0 || touched)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch t = Input.GetTouch(i);
				if (t.fingerId < 0 || t.fingerId >= MaxFingers)
					continue;
				pos[t.fingerId] = t.position;
				down[t.fingerId] = t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
			}
		}
		else
		{
			pos[0] = Input.mousePosition;
			down[0] = Input.GetMouseButton(0);
		}
		touched = Input.touchCount > 0;
		for (int i = 0; i < MaxFingers; i++)
		{
			Finger f = fingers[i];
			f.WasDown = f.IsDown;
			f.IsDown = down[i];
			f.PreviousPosition = f.Position;
			f.Position = pos[i];
			if (f.IsDown && !f.WasDown)
			{
				f.StartPosition = f.PreviousPosition = f.Position;
				f.StartTime = Time.unscaledTime;
				f.Phase = FingerPhase.Begin;
			}
			else
				f.Phase = !f.IsDown ? FingerPhase.None : f.Position != f.PreviousPosition ? FingerPhase.Moving : FingerPhase.Stationary;
		}
		return fingers;
	}
}
