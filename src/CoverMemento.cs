using UnityEngine;

/// <summary>
/// Saved state of a cover: whether it still covers its piece and, for grass, the states left.
/// </summary>
public class CoverMemento : Memento
{
	public bool isActive;
	public Sprite[] stateSprites;
}
