// Stand-in for the Unity engine: Canvas, CanvasGroup and the text generator of UI Text (values kept, nothing drawn).
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class TextGenerator
	{
		public int fontSizeUsedForBestFit { get; internal set; }
	}
}
