using UnityEngine;

/// <summary>
/// Snapshot of a tile's look and cover state; the colour defaults to white.
/// </summary>
public class CollisionableObjectMemento : Memento
{
    public Color defaultColor = Color.white;
    public Sprite defaultSprite;
    public Texture defaultTexture;
    public bool isCovered;
    public bool activateEffectCheck;
}
