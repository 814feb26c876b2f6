using UnityEngine;

/// <summary>
/// Marks a level object as part of the level's dynamic difficulty; substitutions carry it over to
/// the replacing object.
/// </summary>
public class DynamicDifficultyElement : MonoBehaviour
{
}
