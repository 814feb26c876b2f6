using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Steps a ball's flight with the same gravity formulas and bounce rules the simulated ball uses
/// (PhysicsSimulation), sweeping its circle between steps. It records which checked goals the path
/// hits or passes close to and which canvas tiles a painted ball would colour.
/// </summary>
public static class TrajectoryPredictor
{
	/// <summary>
	/// Below this speed for STOPPED_STEPS steps in a row the ball counts as resting and the
	/// prediction ends.
	/// </summary>
	const float STOPPED_SPEED = 0.15f;
	const int STOPPED_STEPS = 5;

	/// <summary>
	/// bounces below 0 means any number; otherwise the path ends at the contact after that many
	/// bounces (0 ends at the first contact). points caps the number of steps, timeStep of -1 uses
	/// the default step.
	/// </summary>
	public static TrajectoryData GetTrajectory(float gravityScale, Vector3 position, Vector2 velocity, int bounces, float radius, LayerMask layerMask, int points, List<CollisionableObject> checkIfClose, PaintColor? paintColor, float timeStep)
	{
		TrajectoryData data = new TrajectoryData();
		data.trajectory = new List<Vector3>();
		data.goalsCollided = new List<CollisionableObject>();
		data.objectsCloseButNotCollided = new List<CollisionableObject>();
		data.lastGoalPositionIndex = -1;
		data.paintedTiles = new Dictionary<PaintColor, Dictionary<CollisionableObject, int>>();
		foreach (PaintColor color in Enum.GetValues(typeof(PaintColor)))
			data.paintedTiles[color] = new Dictionary<CollisionableObject, int>();

		int ballLayer = LayerMask.NameToLayer("Ball");
		float z = position.z;
		Vector2 pos = position;
		CollisionableObject previousCurvedObject = null;
		Collider2D lastCollider = null;
		int stoppedSteps = 0;
		bool ended = false;
		data.trajectory.Add(position);

		for (int step = 0; step < points && !ended; step++)
		{
			Vector2 next = PhysicsSimulation.CalculatePosition(pos, velocity, 1, timeStep, gravityScale);
			Vector2 nextVelocity = PhysicsSimulation.AccummulatedVelocity(velocity, 1, timeStep, gravityScale);
			RaycastHit2D[] hits = Physics2D.CircleCastAll(pos, radius, next - pos, Vector2.Distance(pos, next), layerMask);

			foreach (RaycastHit2D hit in hits)
			{
				Collider2D col = hit.collider;
				// Other balls, plain triggers and the surface just left (touching at the start of
				// the sweep) don't stop the ball.
				if (col.gameObject.layer == ballLayer || (col.isTrigger && !col.CompareTag("Hole") && !col.CompareTag("CollisionableObject"))
					|| (hit.fraction <= 0f && col == lastCollider))
					continue;

				CollisionableObject co = col.GetComponent<CollisionableObject>();
				int index = data.trajectory.Count;
				Touch(ref data, co, index, checkIfClose, ref paintColor);

				if (col.CompareTag("Floor") || col.CompareTag("Hole") || col.CompareTag("Spike"))
				{
					data.trajectory.Add(new Vector3(hit.centroid.x, hit.centroid.y, z));
					ended = true;
					break;
				}

				Vector2 incoming = PhysicsSimulation.AccummulatedVelocity(velocity, hit.fraction, timeStep, gravityScale);
				Vector2 fixedVelocity = Vector2.zero;
				bool recalculate;
				bool isFixed = co != null && ((co.IsCovered && co.cover.HitInRange(hit.point) && co.cover.BounceVelocityModifier(null, hit.normal, incoming, hit.point, previousCurvedObject, out fixedVelocity, out recalculate))
					|| co.BounceVelocityModifier(null, hit.normal, incoming, hit.point, previousCurvedObject, out fixedVelocity, out recalculate));

				// A trigger that sets no velocity (a snowgie, for one) is passed through.
				if (col.isTrigger && !isFixed)
					continue;

				data.trajectory.Add(new Vector3(hit.centroid.x, hit.centroid.y, z));
				if (bounces == 0)
				{
					ended = true;
					break;
				}
				bounces--;

				PhysicsSimulation.SimulateBounce(gravityScale, hit.normal, incoming, hit.point, hit.centroid, hit.fraction, radius, col.sharedMaterial, out nextVelocity, out next, timeStep);
				if (isFixed)
				{
					nextVelocity = fixedVelocity;
					next = PhysicsSimulation.CalculatePosition(hit.centroid, nextVelocity, 1 - hit.fraction, timeStep, gravityScale);
				}
				Vector2 modifiedPosition;
				if (co != null && co.BouncePositionModifier(null, hit.normal, nextVelocity, hit.point, out modifiedPosition))
					next = modifiedPosition;

				previousCurvedObject = co != null && co.Curve != null ? co : null;
				lastCollider = col;
				break;
			}

			if (ended)
				break;

			pos = next;
			velocity = nextVelocity;
			data.trajectory.Add(new Vector3(pos.x, pos.y, z));

			stoppedSteps = velocity.magnitude < STOPPED_SPEED ? stoppedSteps + 1 : 0;
			if (stoppedSteps > STOPPED_STEPS)
				break;
		}

		// Goals missed by less than their small area radius count as close. The last goal is the
		// one reached furthest along the path, hit or close.
		for (int i = 0; i < checkIfClose.Count; i++)
		{
			CollisionableObject goal = checkIfClose[i];
			if (goal == null || !goal.IsAlive || data.goalsCollided.Contains(goal))
				continue;

			Vector2 center = (Vector2)goal.transform.position + goal.smallAreaOffset;
			float closest = float.MaxValue;
			int closestIndex = -1;
			for (int p = 0; p < data.trajectory.Count; p++)
			{
				float distance = Vector2.Distance(data.trajectory[p], center);
				if (distance < closest)
				{
					closest = distance;
					closestIndex = p;
				}
			}

			if (closest <= goal.smallAreaRadius + radius)
			{
				data.objectsCloseButNotCollided.Add(goal);
				if (closestIndex > data.lastGoalPositionIndex)
				{
					data.lastGoalInTrajectory = goal;
					data.lastGoalPositionIndex = closestIndex;
				}
			}
		}

		return data;
	}

	/// <summary>
	/// Records a contact: a checked goal counts once, a paint bucket paints the ball and a painted
	/// ball colours a canvas tile that doesn't already show that colour.
	/// </summary>
	static void Touch(ref TrajectoryData data, CollisionableObject co, int index, List<CollisionableObject> checkIfClose, ref PaintColor? paintColor)
	{
		if (co == null)
			return;

		if (checkIfClose.Contains(co) && co.IsAlive && !data.goalsCollided.Contains(co))
		{
			data.goalsCollided.Add(co);
			data.lastGoalInTrajectory = co;
			data.lastGoalPositionIndex = index;
		}

		PaintBucket bucket = co as PaintBucket;
		CanvasObject canvas = co as CanvasObject;
		if (bucket != null)
		{
			paintColor = bucket.paintColor;
		}
		else if (canvas != null && paintColor.HasValue && (!canvas.IsPainted || canvas.PaintedColor != paintColor.Value))
		{
			Dictionary<CollisionableObject, int> tiles = data.paintedTiles[paintColor.Value];
			if (!tiles.ContainsKey(canvas))
				tiles[canvas] = index;
		}
	}
}
