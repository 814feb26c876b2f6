using UnityEngine;

/// <summary>
/// Cubic Bezier segment. The control points are local to parent when one is given, and every
/// query answers in world space.
/// </summary>
[System.Serializable]
public class BezierCurve
{
	private const int LENGTH_STEPS = 200;

	public Transform parent;
	public Vector3 p0;
	public Vector3 p1;
	public Vector3 p2;
	public Vector3 p3;
	public double length;

	public BezierCurve(Transform parent, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		this.parent = parent;
		this.p0 = p0;
		this.p1 = p1;
		this.p2 = p2;
		this.p3 = p3;
		CalculateLength();
	}

	/// <summary>
	/// A jump from start to end whose control points rise startHeight and endHeight above them.
	/// </summary>
	public static BezierCurve GetParabola(Vector3 start, Vector3 end, float startHeight, float endHeight)
	{
		return new BezierCurve(null, start, start + Vector3.up * startHeight, end + Vector3.up * endHeight, end);
	}

	private Vector2 World(Vector3 point)
	{
		return parent != null ? parent.TransformPoint(point) : point;
	}

	public double CalculateLength()
	{
		double sum = 0;
		Vector2 last = GetPoint(0f);
		for (int i = 1; i <= LENGTH_STEPS; i++)
		{
			Vector2 next = GetPoint((float)i / LENGTH_STEPS);
			sum += Vector2.Distance(last, next);
			last = next;
		}
		length = sum;
		return length;
	}

	public Vector2 GetPoint(float t)
	{
		float u = 1f - t;
		return World(u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3);
	}

	/// <summary>
	/// First derivative in world space.
	/// </summary>
	public Vector2 GetVelocity(float t)
	{
		Vector2 a = World(p0), b = World(p1), c = World(p2), d = World(p3);
		float u = 1f - t;
		return 3f * u * u * (b - a) + 6f * u * t * (c - b) + 3f * t * t * (d - c);
	}

	/// <summary>
	/// Second derivative in world space.
	/// </summary>
	public Vector2 GetAcceleration(float t)
	{
		Vector2 a = World(p0), b = World(p1), c = World(p2), d = World(p3);
		return 6f * (1f - t) * (c - 2f * b + a) + 6f * t * (d - 2f * c + b);
	}

	/// <summary>
	/// Unit normal on the left of the direction of travel.
	/// </summary>
	public Vector2 GetNormalVectorAt(float t)
	{
		Vector2 tangent = GetVelocity(t).normalized;
		return new Vector2(-tangent.y, tangent.x);
	}

	/// <summary>
	/// Unit normal pointing into the bend. A straight stretch answers the left normal.
	/// </summary>
	public Vector2 GetConcaveNormalAt(float t)
	{
		Vector2 v = GetVelocity(t), a = GetAcceleration(t);
		return (v.x * a.y - v.y * a.x) < 0f ? -GetNormalVectorAt(t) : GetNormalVectorAt(t);
	}

	/// <summary>
	/// Unsigned curvature, the inverse of the bend radius.
	/// </summary>
	public float GetCurvatureAt(float t)
	{
		Vector2 v = GetVelocity(t), a = GetAcceleration(t);
		float speed = v.magnitude;
		return speed < 1e-6f ? 0f : Mathf.Abs(v.x * a.y - v.y * a.x) / (speed * speed * speed);
	}

	/// <summary>
	/// Parameter of the point of the curve nearest to point: a coarse scan refined by halving steps.
	/// </summary>
	public float GetClosestParam(Vector2 point)
	{
		float best = 0f, bestDistance = float.MaxValue;
		for (int i = 0; i <= 50; i++)
		{
			float distance = (GetPoint(i / 50f) - point).sqrMagnitude;
			if (distance < bestDistance)
			{
				bestDistance = distance;
				best = i / 50f;
			}
		}
		for (float step = 0.01f; step > 1e-5f; step *= 0.5f)
		{
			foreach (float t in new float[] { best - step, best + step })
			{
				float distance = (GetPoint(Mathf.Clamp01(t)) - point).sqrMagnitude;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = Mathf.Clamp01(t);
				}
			}
		}
		return best;
	}
}
