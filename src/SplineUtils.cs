using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Geometry of pieces laid along splines: their slots, bending their graphics to the curve, and
/// line and side tests against the curve.
/// </summary>
public static class SplineUtils
{
	/// <summary>
	/// Columns of the strip mesh a sprite becomes when it is bent.
	/// </summary>
	private const int BEND_COLUMNS = 16;
	private const int LENGTH_SAMPLES = 100;
	private const int INTERSECTION_SAMPLES = 64;

	/// <summary>
	/// Maps a point drawn in XY into the spline's plane; inverse maps it back to XY. The third
	/// coordinate is kept in the remaining axis.
	/// </summary>
	public static Vector3 ToPlane(Vector3 point, SplineBase.Plane plane, bool inverse = false)
	{
		switch (plane)
		{
			case SplineBase.Plane.XZ:
				return new Vector3(point.x, point.z, point.y);
			case SplineBase.Plane.YZ:
				return inverse ? new Vector3(point.y, point.z, point.x) : new Vector3(point.z, point.x, point.y);
			default:
				return point;
		}
	}

	/// <summary>
	/// Lays pieces of the element's width along the spline, gap being the space between pieces as
	/// a share of that width, and centres the row. With stretch the spacing grows so the row spans
	/// the whole spline.
	/// </summary>
	public static List<SplinePoint> CalculatePiecePositions(Spline spline, GameElement piece, float gap, bool stretch)
	{
		List<SplinePoint> points = new List<SplinePoint>();
		float width = GameElementsPrefabUtility.GetWidth(piece) * spline.transform.lossyScale.x;
		float length = spline.Length;
		if (width <= 0f || length < width)
			return points;

		float step = width * (1f + gap);
		int count = Mathf.FloorToInt((length - width) / step) + 1;
		if (stretch && count > 1)
			step = (length - width) / (count - 1);
		float start = (length - step * (count - 1)) / 2f;

		for (int i = 0; i < count; i++)
		{
			SplinePoint point = new SplinePoint();
			float param;
			point.distance = start + step * i;
			spline.PositionAtDistancePrecise(point.distance, out param, out point.bezier);
			Vector2 tangent = point.bezier.GetVelocity(param);
			point.angle = Mathf.Atan2(tangent.y, tangent.x) * Mathf.Rad2Deg;
			if (i > 0)
			{
				point.Previous = points[i - 1];
				points[i - 1].Next = point;
			}
			points.Add(point);
		}

		// A closed spline joins its last piece to its first.
		if (spline.closed && count > 2)
		{
			points[0].Previous = points[count - 1];
			points[count - 1].Next = points[0];
		}
		return points;
	}

	/// <summary>
	/// Index of the piece slot nearest to position.
	/// </summary>
	public static int GetIndexFromPosition(Spline spline, Vector3 position)
	{
		int index = 0;
		float nearest = float.MaxValue;
		for (int i = 0; i < spline.piecePoints.Count; i++)
		{
			float distance = ((Vector2)spline.PositionAtDistancePrecise(spline.piecePoints[i].distance) - (Vector2)position).sqrMagnitude;
			if (distance < nearest)
			{
				nearest = distance;
				index = i;
			}
		}
		return index;
	}

	/// <summary>
	/// Bends the graphic of target to the curve under its slot. A sprite becomes a strip mesh
	/// drawn by a SpriteMeshRenderer. A given mesh is taken as already bent to the same pose and
	/// only copied, its UVs made relative to sprite (or to its own corners when no sprite is
	/// given).
	/// </summary>
	public static void Bend(GameObject target, SplinePoint point, Mesh mesh = null, Sprite sprite = null)
	{
		Transform targetTransform = target.transform;
		SpriteRenderer spriteRenderer = target.GetComponent<SpriteRenderer>();
		MeshFilter filter = target.GetComponent<MeshFilter>();
		Mesh bent;

		if (mesh != null)
		{
			bent = CopyMesh(mesh);
			SpriteMeshRenderer.NormalizeMeshUVs(bent, sprite != null ? SpriteMeshRenderer.NormalizedRectInAtlas(sprite) : (Rect?)null);
		}
		else
		{
			if (spriteRenderer != null && spriteRenderer.sprite != null)
				bent = StripMesh(spriteRenderer.sprite);
			else if (filter != null)
				bent = filter.mesh;
			else
				return;

			if (point.bezier != null)
			{
				float[] lengths = ArcLengths(point.bezier);
				float origin = point.bezier.GetClosestParam(targetTransform.position);
				Vector2 center = point.bezier.GetPoint(origin);
				Vector2 normal = point.bezier.GetNormalVectorAt(origin);
				Vector2 tangent = new Vector2(normal.y, -normal.x);
				float originLength = LengthAt(lengths, origin);
				// Past the ends of its segment the piece goes on along the neighbouring segments.
				BezierCurve next = Neighbour(point, true), previous = Neighbour(point, false);
				float[] nextLengths = next != null ? ArcLengths(next) : null;
				float[] previousLengths = previous != null ? ArcLengths(previous) : null;

				Vector3[] vertices = bent.vertices;
				for (int i = 0; i < vertices.Length; i++)
				{
					Vector3 world = targetTransform.TransformPoint(vertices[i]);
					Vector2 offset = (Vector2)world - center;
					float along = originLength + Vector2.Dot(offset, tangent);
					Vector2 bentNormal, onCurve;
					if (along > lengths[LENGTH_SAMPLES] && next != null)
						onCurve = PointAtLength(next, nextLengths, along - lengths[LENGTH_SAMPLES], out bentNormal);
					else if (along < 0f && previous != null)
						onCurve = PointAtLength(previous, previousLengths, previousLengths[LENGTH_SAMPLES] + along, out bentNormal);
					else
						onCurve = PointAtLength(point.bezier, lengths, along, out bentNormal);
					Vector3 moved = onCurve + bentNormal * Vector2.Dot(offset, normal);
					moved.z = world.z;
					vertices[i] = targetTransform.InverseTransformPoint(moved);
				}
				bent.vertices = vertices;
			}
		}

		if (spriteRenderer != null)
		{
			Sprite targetSprite = spriteRenderer.sprite;
			Color color = spriteRenderer.color;
			Material material = spriteRenderer.sharedMaterial;
			int layer = spriteRenderer.sortingLayerID;
			int order = spriteRenderer.sortingOrder;
			Object.DestroyImmediate(spriteRenderer);

			filter = target.AddComponent<MeshFilter>();
			filter.sharedMesh = bent;
			MeshRenderer meshRenderer = target.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterial = material;
			meshRenderer.sortingLayerID = layer;
			meshRenderer.sortingOrder = order;
			SpriteMeshRenderer spriteMeshRenderer = target.AddComponent<SpriteMeshRenderer>();
			spriteMeshRenderer.sprite = targetSprite;
			spriteMeshRenderer.tint = color;
		}
		else if (filter != null)
		{
			filter.sharedMesh = bent;
		}
	}

	/// <summary>
	/// Fits a particle effect over a bent piece: centred on its mesh, turned to rotation, every
	/// system emitting from the mesh's box times scale.
	/// </summary>
	public static void BendParticles(GameObject particles, MeshFilter meshFilter, float scale, Quaternion rotation)
	{
		Bounds bounds = meshFilter.sharedMesh.bounds;
		particles.transform.position = meshFilter.transform.TransformPoint(bounds.center);
		particles.transform.rotation = rotation;
		foreach (ParticleSystem system in particles.GetComponentsInChildren<ParticleSystem>())
		{
			ParticleSystem.ShapeModule shape = system.shape;
			shape.box = Vector3.Scale(bounds.size, meshFilter.transform.lossyScale) * scale;
		}
	}

	/// <summary>
	/// Parameter where the line through point along direction crosses the curve, the crossing
	/// nearest to point when there are several; -1 and a null curve when it misses.
	/// </summary>
	public static float IntersectionParamWithLine(BezierCurve curve, Vector2 point, Vector2 direction, out BezierCurve intersectedCurve)
	{
		float best = -1f, nearest = float.MaxValue;
		float lastT = 0f, last = Cross(curve.GetPoint(0f) - point, direction);
		for (int i = 1; i <= INTERSECTION_SAMPLES; i++)
		{
			float t = (float)i / INTERSECTION_SAMPLES, value = Cross(curve.GetPoint(t) - point, direction);
			if (last * value <= 0f)
			{
				// Halving keeps the end whose sign differs from the low end.
				float low = lastT, high = t, lowValue = last;
				for (int j = 0; j < 24; j++)
				{
					float middle = (low + high) / 2f, middleValue = Cross(curve.GetPoint(middle) - point, direction);
					if (lowValue * middleValue <= 0f)
						high = middle;
					else
					{
						low = middle;
						lowValue = middleValue;
					}
				}
				float root = (low + high) / 2f, distance = (curve.GetPoint(root) - point).sqrMagnitude;
				if (distance < nearest)
				{
					nearest = distance;
					best = root;
				}
			}
			lastT = t;
			last = value;
		}
		intersectedCurve = best >= 0f ? curve : null;
		return best;
	}

	/// <summary>
	/// Point where the line crosses the curve, or Vector2.up * float.MaxValue when it misses.
	/// </summary>
	public static Vector2 IntersectionPointWithLine(BezierCurve curve, Vector2 point, Vector2 direction)
	{
		BezierCurve intersected;
		float param = IntersectionParamWithLine(curve, point, direction, out intersected);
		return intersected != null ? curve.GetPoint(param) : Vector2.up * float.MaxValue;
	}

	/// <summary>
	/// 1 when point lies on the piece's top side (left of the direction of travel), else -1.
	/// </summary>
	public static int GetSide(Vector2 point, SplinePoint splinePoint)
	{
		Vector2 origin, normal;
		if (splinePoint.bezier != null)
		{
			float param = splinePoint.bezier.GetClosestParam(point);
			origin = splinePoint.bezier.GetPoint(param);
			normal = splinePoint.bezier.GetNormalVectorAt(param);
		}
		else
		{
			origin = splinePoint.piece.transform.position;
			normal = Quaternion.AngleAxis(splinePoint.angle, Vector3.forward) * Vector3.up;
		}
		return Vector2.Dot(point - origin, normal) >= 0f ? 1 : -1;
	}

	public static void DrawBezierCurve(BezierCurve curve, float step, SplineBase.Plane plane)
	{
		Vector3 last = ToPlane(curve.GetPoint(0f), plane);
		for (float t = step; t < 1f + step; t += step)
		{
			Vector3 next = ToPlane(curve.GetPoint(Mathf.Min(t, 1f)), plane);
			Gizmos.DrawLine(last, next);
			last = next;
		}
	}

	/// <summary>
	/// Draws at every piece the concave normal, as long as normalLength times the bend's curvature.
	/// </summary>
	public static void DrawSlideInfo(Spline spline, float normalLength)
	{
		if (spline.piecePoints == null)
			return;

		Gizmos.color = Color.green;
		foreach (SplinePoint point in spline.piecePoints)
		{
			if (point.bezier == null)
				continue;
			Vector3 position = spline.PositionAtDistancePrecise(point.distance);
			float param = point.bezier.GetClosestParam(position);
			Gizmos.DrawLine(position, position + (Vector3)point.bezier.GetConcaveNormalAt(param) * normalLength * point.bezier.GetCurvatureAt(param));
		}
	}

	private static float Cross(Vector2 a, Vector2 b)
	{
		return a.x * b.y - a.y * b.x;
	}

	private static Mesh CopyMesh(Mesh mesh)
	{
		Mesh copy = new Mesh();
		copy.vertices = mesh.vertices;
		copy.uv = mesh.uv;
		copy.triangles = mesh.triangles;
		return copy;
	}

	/// <summary>
	/// A strip of BEND_COLUMNS quads over the sprite's bounds, bottom and top vertex per column,
	/// with UVs from 0 to 1.
	/// </summary>
	private static Mesh StripMesh(Sprite sprite)
	{
		Bounds bounds = sprite.bounds;
		Vector3[] vertices = new Vector3[(BEND_COLUMNS + 1) * 2];
		Vector2[] uv = new Vector2[vertices.Length];
		int[] triangles = new int[BEND_COLUMNS * 6];
		for (int i = 0; i <= BEND_COLUMNS; i++)
		{
			float share = (float)i / BEND_COLUMNS, x = bounds.min.x + bounds.size.x * share;
			vertices[i * 2] = new Vector3(x, bounds.min.y);
			vertices[i * 2 + 1] = new Vector3(x, bounds.max.y);
			uv[i * 2] = new Vector2(share, 0f);
			uv[i * 2 + 1] = new Vector2(share, 1f);
			if (i < BEND_COLUMNS)
			{
				int v = i * 2, t = i * 6;
				triangles[t] = v;
				triangles[t + 1] = v + 1;
				triangles[t + 2] = v + 3;
				triangles[t + 3] = v;
				triangles[t + 4] = v + 3;
				triangles[t + 5] = v + 2;
			}
		}
		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		return mesh;
	}

	/// <summary>
	/// The first segment after (or before) the slot's own one, found through the neighbouring slots.
	/// </summary>
	private static BezierCurve Neighbour(SplinePoint point, bool forward)
	{
		for (SplinePoint other = forward ? point.Next : point.Previous; other != null && other != point; other = forward ? other.Next : other.Previous)
		{
			if (other.bezier != null && other.bezier != point.bezier)
				return other.bezier;
		}
		return null;
	}

	/// <summary>
	/// Running arc length at LENGTH_SAMPLES + 1 even parameter steps.
	/// </summary>
	private static float[] ArcLengths(BezierCurve curve)
	{
		float[] lengths = new float[LENGTH_SAMPLES + 1];
		Vector2 last = curve.GetPoint(0f);
		for (int i = 1; i <= LENGTH_SAMPLES; i++)
		{
			Vector2 next = curve.GetPoint((float)i / LENGTH_SAMPLES);
			lengths[i] = lengths[i - 1] + Vector2.Distance(last, next);
			last = next;
		}
		return lengths;
	}

	private static float LengthAt(float[] lengths, float param)
	{
		float index = param * LENGTH_SAMPLES;
		int low = Mathf.Min(Mathf.FloorToInt(index), LENGTH_SAMPLES - 1);
		return Mathf.LerpUnclamped(lengths[low], lengths[low + 1], index - low);
	}

	/// <summary>
	/// Point at arc length s from the curve's start, with its normal. Past either end the curve
	/// goes on straight along its end tangent.
	/// </summary>
	private static Vector2 PointAtLength(BezierCurve curve, float[] lengths, float s, out Vector2 normal)
	{
		float total = lengths[LENGTH_SAMPLES];
		if (s <= 0f || s >= total)
		{
			float end = s <= 0f ? 0f : 1f;
			normal = curve.GetNormalVectorAt(end);
			return curve.GetPoint(end) + new Vector2(normal.y, -normal.x) * (s <= 0f ? s : s - total);
		}
		int low = 0, high = LENGTH_SAMPLES;
		while (high - low > 1)
		{
			int middle = (low + high) / 2;
			if (lengths[middle] <= s)
				low = middle;
			else
				high = middle;
		}
		float param = (low + Mathf.InverseLerp(lengths[low], lengths[high], s)) / LENGTH_SAMPLES;
		normal = curve.GetNormalVectorAt(param);
		return curve.GetPoint(param);
	}
}
