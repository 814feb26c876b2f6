using UnityEngine;

/// <summary>
/// Declares no members of its own; attaching it adds nothing beyond what MonoBehaviour provides.
/// </summary>
public class SortingLayerExposed : MonoBehaviour
{

}
