// Stand-in for the Unity engine: Gizmos and the immediate-mode GUI, which draw nothing (buttons are never pressed).
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		public static bool Button(Rect position, string text) { return false; }
		public static void Label(Rect position, string text) { }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return clientRect; }
	}
}
