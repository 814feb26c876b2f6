// Stand-in for the Unity engine: 2D colliders (circle, oriented box, polygon) and the 2D physics material.
using System.Collections.Generic;

namespace UnityEngine
{
	public class PhysicsMaterial2D : Object
	{
		public float bounciness { get; set; }
		public float friction { get; set; } = 0.4f;

		public PhysicsMaterial2D()
		{
		}
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }

		public Rigidbody2D attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody2D>(); }
		}

		public Bounds bounds
		{
			get
			{
				Shape2D s = WorldShape();
				return new Bounds(new Vector3((s.min.x + s.max.x) / 2f, (s.min.y + s.max.y) / 2f, transform.position.z), s.max - s.min);
			}
		}

		internal abstract Shape2D WorldShape();

		internal Shape2D Poly(bool closed, float skin, params Vector2[][] paths)
		{
			Vector2[][] world = new Vector2[paths.Length][];
			for (int i = 0; i < paths.Length; i++)
			{
				world[i] = new Vector2[paths[i].Length];
				for (int j = 0; j < world[i].Length; j++)
					world[i][j] = transform.TransformPoint(paths[i][j] + offset);
			}
			return new Shape2D(world, closed, skin * Scale(), transform.position);
		}

		internal float Scale()
		{
			Vector3 s = transform.lossyScale;
			return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		internal override Shape2D WorldShape()
		{
			return new Shape2D(transform.TransformPoint(offset), radius * Scale());
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public float edgeRadius { get; set; }

		internal override Shape2D WorldShape()
		{
			Vector2 e = size / 2f;
			return Poly(true, edgeRadius, new[] { new Vector2(-e.x, -e.y), new Vector2(e.x, -e.y), new Vector2(e.x, e.y), new Vector2(-e.x, e.y) });
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		/// <summary>
		/// The single path starts with no points, and this class has no way to set it, so the
		/// collider's shape has no vertices. Unity gives a new PolygonCollider2D a default outline.
		/// </summary>
		List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };

		internal override Shape2D WorldShape()
		{
			return Poly(true, 0f, paths.ToArray());
		}
	}
}
