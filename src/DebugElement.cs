using UnityEngine;

/// <summary>
/// Element shown only in builds that offer the debug switch in settings.
/// </summary>
public class DebugElement : MonoBehaviour
{
	public static bool showDebugButton;

	public virtual void Start()
	{
		gameObject.SetActive(showDebugButton);
	}
}
