using UnityEngine;

/// <summary>
/// Serializable, so Unity can store it inside fields of components.
/// </summary>
[System.Serializable]
public class GoalImageEntry 
{
    public LevelType levelType;
    public string imageName;
}
