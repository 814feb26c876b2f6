using UnityEngine;

/// <summary>
/// Debug switch in the settings popover, shown there with the debug button.
/// </summary>
public class DebugElementsSwitcher : MonoBehaviour
{
}
