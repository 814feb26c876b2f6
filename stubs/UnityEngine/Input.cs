// Stand-in for the Unity engine: Input (mouse, keys, touches, axes) fed by a simulation API and latched per frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began, Stationary, Ended, Canceled
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		Escape = 27,
		A = 97,
		Mouse0 = 323
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), cur = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), downQ = new HashSet<KeyCode>(), upQ = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] tcur = new Touch[0];

		public static Vector3 mousePosition { get; private set; }
		public static Vector3 acceleration { get; private set; }
		public static int touchCount { get { return tcur.Length; } }

		public static Touch GetTouch(int index) { return tcur[index]; }
		public static bool GetKey(KeyCode key) { return cur.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		/// <summary>
		/// An axis name that was never set gives 0 in this stub, unlike Unity, which throws an
		/// ArgumentException for an axis that is not set up.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }

		public static void SetMousePosition(Vector3 p) { mousePosition = p; }
		public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }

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
			tcur = tcur.Where(t => t.phase < TouchPhase.Ended).Select(t => { t.phase = TouchPhase.Stationary; return t; }).ToArray();
		}

		internal static void ResetState()
		{
			foreach (HashSet<KeyCode> s in new[] { held, cur, down, up, downQ, upQ })
			{
				s.Clear();
			}
			axes.Clear();
			tcur = new Touch[0];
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
