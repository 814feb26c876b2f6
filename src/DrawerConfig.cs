using UnityEngine;

/// <summary>
/// Tint of the aim line for one ball type.
/// </summary>
[System.Serializable]
public class DrawerConfig
{
	public BallType ballType;
	public Color tintColor = Color.white;
}
