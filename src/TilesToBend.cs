using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the level root and lists the tiles laid along curved rows. The prefab fixes keep the
/// list pointing at the substituted tiles; Init then bends each one along its spline point.
/// </summary>
public class TilesToBend : MonoBehaviour
{
	public List<CollisionableObject> tileList = new List<CollisionableObject>();

	public void Init()
	{
		foreach (CollisionableObject tile in tileList)
		{
			if (tile == null || tile.Curve == null || !tile.Index.HasValue)
				continue;

			SplineUtils.Bend(tile.gameObject, tile.Curve.piecePoints[tile.Index.Value]);
			tile.InitializeRenderers();
		}
	}
}
