using UnityEngine;

/// <summary>
/// Debug switch in the settings popover: shows or hides the debug elements it lists.
/// </summary>
public class DebugElementsSwitcher : MonoBehaviour
{
	public GameObject[] debugElements;

	public void Switch()
	{
		foreach (GameObject element in debugElements)
			element.SetActive(!element.activeSelf);
	}
}
