// Stand-in for the Unity engine: Input (mouse, keys, touches, axes) fed by a simulation API and latched per frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began, Moved, Stationary, Ended, Canceled
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), cur = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), downQ = new HashSet<KeyCode>(), upQ = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] tcur = new Touch[0], tnext;

		public static Vector3 mousePosition { get; private set; }
		public static Vector3 acceleration { get; private set; }
		public static bool touchSupported { get { return true; } }
		public static bool multiTouchEnabled { get; set; } = true;
		public static Touch[] touches { get { return (Touch[])tcur.Clone(); } }
		public static int touchCount { get { return tcur.Length; } }
		public static bool anyKey { get { return cur.Count > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0; } }

		public static Touch GetTouch(int index) { return tcur[index]; }
		public static bool GetKey(KeyCode key) { return cur.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

		public static void SetMousePosition(Vector3 p) { mousePosition = p; }
		public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		public static void SetTouches(params Touch[] touches) { tnext = (Touch[])touches.Clone(); }

		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed ? held.Add(key) : held.Remove(key))
			{
				(pressed ? downQ : upQ).Add(key);
			}
		}

		internal static void BeginFrame()
		{
			Move(downQ, down);
			Move(upQ, up);
			cur.Clear();
			cur.UnionWith(held);
			if (tnext != null)
			{
				tcur = tnext;
				tnext = null;
			}
			else
			{
				tcur = tcur.Where(t => t.phase < TouchPhase.Ended).Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
			}
		}

		internal static void ResetState()
		{
			foreach (HashSet<KeyCode> s in new[] { held, cur, down, up, downQ, upQ })
			{
				s.Clear();
			}
			axes.Clear();
			tcur = new Touch[0];
			tnext = null;
			mousePosition = acceleration = Vector3.zero;
		}

		static void Move(HashSet<KeyCode> from, HashSet<KeyCode> to)
		{
			to.Clear();
			to.UnionWith(from);
			from.Clear();
		}
	}
}
