using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A predicted ball path: its points, the checked goals it hits or passes close to, and the canvas
/// tiles it would paint, by colour, with the index of the point where each is reached.
/// </summary>
public struct TrajectoryData
{
	public List<Vector3> trajectory;
	public List<CollisionableObject> goalsCollided;
	public List<CollisionableObject> objectsCloseButNotCollided;
	public CollisionableObject lastGoalInTrajectory;
	public int lastGoalPositionIndex;
	public Dictionary<PaintColor, Dictionary<CollisionableObject, int>> paintedTiles;
}
