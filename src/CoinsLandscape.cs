using UnityEngine;

/// <summary>
/// Adds no members of its own, so it behaves exactly as CoinsLabel and only gives the landscape
/// layout a separate component type.
/// </summary>
public class CoinsLandscape : CoinsLabel {
}
