// Stand-in for the Unity engine: 2D physics queries (casts, overlaps), the fixed step that moves bodies, and the collision/trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Vector2 centroid { get; set; }
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }
		public Collider2D collider { get; internal set; }

		public Rigidbody2D rigidbody
		{
			get { return collider != null ? collider.attachedRigidbody : null; }
		}

		public Transform transform
		{
			get { return rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null; }
		}
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Rigidbody2D rigidbody { get; internal set; }
		public ContactPoint2D[] contacts { get; internal set; }
		public Vector2 relativeVelocity { get; internal set; }

		public GameObject gameObject
		{
			get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; }
		}
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5;

		public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
		public static bool queriesHitTriggers { get; set; } = true;
		public static bool queriesStartInColliders { get; set; } = true;
		public static bool autoSimulation { get; set; } = true;

		sealed class Contact
		{
			public Collider2D a, b;
			public Rigidbody2D ra, rb;
			public Vector2 point, normal;
		}

		static Dictionary<(int, int, bool), Contact> contacts = new Dictionary<(int, int, bool), Contact>();

		static (int, int) Key(Object a, Object b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x, y) : (y, x);
		}

		internal static void ResetState()
		{
			contacts.Clear();
			gravity = new Vector2(0f, -9.81f);
			queriesHitTriggers = queriesStartInColliders = autoSimulation = true;
		}

		internal static void Step(float dt)
		{
			if (autoSimulation)
				Run(dt);
		}

		static bool Live(Collider2D c)
		{
			if (c == null || !c.enabled || !c.gameObject.activeInHierarchy)
				return false;
			Rigidbody2D rb = c.attachedRigidbody;
			return rb == null || rb.simulated;
		}

		static List<Collider2D> Query(int layerMask, float minDepth, float maxDepth)
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (Collider2D c in Object.LiveComponents<Collider2D>())
			{
				float z = c.transform.position.z;
				if (Live(c) && ((1 << c.gameObject.layer) & layerMask) != 0 && (queriesHitTriggers || !c.isTrigger) && z >= minDepth && z <= maxDepth)
					list.Add(c);
			}
			return list;
		}

		static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
		{
			Vector2 d = direction.normalized, end = origin + d * (float.IsInfinity(distance) ? 1e6f : distance);
			Vector2 lo = Vector2.Min(origin, end) - new Vector2(radius, radius), hi = Vector2.Max(origin, end) + new Vector2(radius, radius);
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Query(layerMask, minDepth, maxDepth))
			{
				Shape2D s = c.WorldShape();
				float t;
				Vector2 point, normal;
				if (s.Empty || !s.Near(lo, hi) || !s.Cast(origin, d, radius, distance, out t, out point, out normal) || t == 0f && !queriesStartInColliders)
					continue;
				hits.Add(new RaycastHit2D { collider = c, point = point, normal = normal, centroid = origin + d * t, distance = t, fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance });
			}
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits;
		}

		static List<Collider2D> Overlap(Func<Shape2D, bool> test, Vector2 lo, Vector2 hi, int layerMask, float minDepth, float maxDepth)
		{
			List<Collider2D> list = Query(layerMask, minDepth, maxDepth).FindAll(c =>
			{
				Shape2D s = c.WorldShape();
				return !s.Empty && s.Near(lo, hi) && test(s);
			});
			list.Sort((x, y) => x.transform.position.z.CompareTo(y.transform.position.z));
			return list;
		}

		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
		{
			List<RaycastHit2D> hits = Cast(origin, radius, direction, distance, layerMask, minDepth, maxDepth);
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}

		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
		{
			return Cast(origin, radius, direction, distance, layerMask, minDepth, maxDepth).ToArray();
		}

		static List<Collider2D> Circle(Vector2 point, float radius, int layerMask, float minDepth, float maxDepth)
		{
			Vector2 e = new Vector2(radius, radius), p, n;
			float sep;
			return Overlap(s => s.CircleHit(point, radius, out p, out n, out sep), point - e, point + e, layerMask, minDepth, maxDepth);
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
		{
			return Circle(point, radius, layerMask, minDepth, maxDepth).ToArray();
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
		{
			List<Collider2D> list = Overlap(s => s.Contains(point), point, point, layerMask, minDepth, maxDepth);
			return list.Count > 0 ? list[0] : null;
		}

		static void Run(float dt)
		{
			foreach (Rigidbody2D rb in Object.LiveComponents<Rigidbody2D>())
				if (rb.simulated && rb.gameObject.activeInHierarchy)
					rb.Step(dt);

			HashSet<(int, int)> jointed = new HashSet<(int, int)>();
			foreach (Joint2D j in Object.LiveComponents<Joint2D>())
				if (j.enabled && !j.enableCollision && j.connectedBody != null && j.attachedRigidbody != null)
					jointed.Add(Key(j.attachedRigidbody, j.connectedBody));

			var live = new List<(Collider2D c, Shape2D s, Rigidbody2D rb)>();
			foreach (Collider2D c in Object.LiveComponents<Collider2D>())
				if (Live(c))
					live.Add((c, c.WorldShape(), c.attachedRigidbody));
			live.Sort((x, y) => x.c.GetInstanceID().CompareTo(y.c.GetInstanceID()));

			var now = new Dictionary<(int, int, bool), Contact>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					var (a, sa, ra) = live[i];
					var (b, sb, rb) = live[j];
					bool trigger = a.isTrigger || b.isTrigger;
					if (trigger ? !Moves(ra) && !Moves(rb) : !Dynamic(ra) && !Dynamic(rb))
						continue;
					if (ra == rb || sa.Empty || sb.Empty || !sa.Near(sb.min, sb.max))
						continue;
					if (ra != null && rb != null && jointed.Contains(Key(ra, rb)))
						continue;
					Contact k = new Contact { a = a, b = b, ra = ra, rb = rb };
					if (Shape2D.Overlap(sa, sb, out k.point, out k.normal, out _))
						now[(a.GetInstanceID(), b.GetInstanceID(), trigger)] = k;
				}

			List<Action> messages = new List<Action>();
			foreach (var e in now)
			{
				string stage = contacts.ContainsKey(e.Key) ? "Stay2D" : "Enter2D";
				Queue(messages, e.Value, e.Key.Item3, stage);
			}
			foreach (var e in contacts)
				if (!now.ContainsKey(e.Key))
					Queue(messages, e.Value, e.Key.Item3, "Exit2D");
			contacts = now;
			foreach (Action m in messages)
				m();
		}

		static bool Moves(Rigidbody2D rb)
		{
			return rb != null && rb.bodyType != RigidbodyType2D.Static;
		}

		static bool Dynamic(Rigidbody2D rb)
		{
			return rb != null && rb.bodyType == RigidbodyType2D.Dynamic;
		}

		static void Queue(List<Action> messages, Contact k, bool trigger, string stage)
		{
			bool exit = stage == "Exit2D";
			Rigidbody2D ra = k.ra, rb = k.rb;
			if (trigger)
			{
				Send(messages, k.a, ra, "OnTrigger" + stage, k.b);
				Send(messages, k.b, rb, "OnTrigger" + stage, k.a);
				return;
			}
			Vector2 va = ra != null ? ra.velocity : Vector2.zero, vb = rb != null ? rb.velocity : Vector2.zero;
			Send(messages, k.a, ra, "OnCollision" + stage, Collide(k.b, rb, k.point, k.normal, vb - va, exit));
			Send(messages, k.b, rb, "OnCollision" + stage, Collide(k.a, ra, k.point, -k.normal, va - vb, exit));
		}

		static Collision2D Collide(Collider2D other, Rigidbody2D otherBody, Vector2 point, Vector2 normal, Vector2 relative, bool exit)
		{
			ContactPoint2D[] points = exit ? new ContactPoint2D[0] : new[] { new ContactPoint2D { point = point, normal = normal } };
			return new Collision2D { collider = other, rigidbody = otherBody, contacts = points, relativeVelocity = relative };
		}

		static void Send(List<Action> messages, Collider2D self, Rigidbody2D body, string message, object arg)
		{
			if (self == null)
				return;
			GameObject go = self.gameObject;
			messages.Add(() =>
			{
				if (go != null)
					go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			});
			if (body != null && body.gameObject != go)
			{
				GameObject bgo = body.gameObject;
				messages.Add(() =>
				{
					if (bgo != null)
						bgo.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
				});
			}
		}
	}
}
