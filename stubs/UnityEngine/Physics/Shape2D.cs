// Stand-in for the Unity engine: world-space geometry of a 2D collider (circle, or polygon/chain of segments) for overlaps and casts.
using System.Collections.Generic;

namespace UnityEngine
{
	internal sealed class Shape2D
	{
		internal readonly bool circle, closed;
		internal readonly Vector2 c, min, max;
		internal readonly float r;
		const float Slop = 0.005f;
		readonly List<Vector2[]> segs = new List<Vector2[]>();

		internal Shape2D(Vector2 center, float radius)
		{
			circle = true;
			c = center;
			r = radius;
			min = c - new Vector2(r, r);
			max = c + new Vector2(r, r);
		}

		internal Shape2D(Vector2[][] paths, bool closed, float skin, Vector2 origin)
		{
			this.closed = closed;
			r = skin;
			min = max = c = origin;
			Vector2 sum = Vector2.zero;
			int n = 0;
			foreach (Vector2[] p in paths)
				for (int i = 0; i < p.Length; i++)
				{
					if (n++ == 0)
						min = max = p[i];
					min = Vector2.Min(min, p[i]);
					max = Vector2.Max(max, p[i]);
					sum += p[i];
					if (i + 1 < p.Length || closed && p.Length > 2)
						segs.Add(new[] { p[i], p[(i + 1) % p.Length] });
				}
			if (n > 0)
				c = sum / n;
			min -= new Vector2(r, r);
			max += new Vector2(r, r);
		}

		internal bool Empty
		{
			get { return !circle && segs.Count == 0; }
		}

		internal bool Near(Vector2 lo, Vector2 hi)
		{
			return lo.x <= max.x && hi.x >= min.x && lo.y <= max.y && hi.y >= min.y;
		}

		internal bool Contains(Vector2 p)
		{
			Vector2 n;
			return circle ? (p - c).sqrMagnitude <= r * r : InsidePoly(p) || r > 0f && (p - Closest(p, out n)).sqrMagnitude <= r * r;
		}

		bool InsidePoly(Vector2 p)
		{
			bool inside = false;
			if (closed)
				foreach (Vector2[] s in segs)
					if ((s[0].y > p.y) != (s[1].y > p.y) && p.x < s[0].x + (p.y - s[0].y) * (s[1].x - s[0].x) / (s[1].y - s[0].y))
						inside = !inside;
			return inside;
		}

		Vector2 Closest(Vector2 p, out Vector2 normal)
		{
			Vector2 best = c;
			float bd = float.MaxValue;
			normal = Vector2.up;
			foreach (Vector2[] s in segs)
			{
				Vector2 ab = s[1] - s[0];
				float l = ab.sqrMagnitude;
				Vector2 q = l == 0f ? s[0] : s[0] + ab * Mathf.Clamp01(Vector2.Dot(p - s[0], ab) / l);
				if ((p - q).sqrMagnitude < bd)
				{
					bd = (p - q).sqrMagnitude;
					best = q;
					normal = Normal(s[0], s[1]);
				}
			}
			return best;
		}

		static Vector2 Normal(Vector2 a, Vector2 b)
		{
			Vector2 e = (b - a).normalized;
			return new Vector2(e.y, -e.x);
		}

		// Overlap of a circle (center p, radius pr) with this shape; the normal points from this shape toward the circle.
		internal bool CircleHit(Vector2 p, float pr, out Vector2 point, out Vector2 normal, out float sep)
		{
			if (circle)
			{
				Vector2 d = p - c;
				float l = d.magnitude;
				normal = l > 1e-6f ? d / l : Vector2.up;
				point = c + normal * r;
				sep = l - r - pr;
				return sep <= 0f;
			}
			Vector2 en;
			point = Closest(p, out en);
			Vector2 dd = p - point;
			float dist = dd.magnitude;
			bool inside = InsidePoly(p);
			if (dist > 1e-6f)
				normal = inside ? -dd / dist : dd / dist;
			else
				normal = Vector2.Dot(en, point - c) >= 0f ? en : -en;
			sep = (inside ? -dist : dist) - pr - r;
			return sep <= 0f;
		}

		// Overlap of two shapes; the normal points from b toward a, sep is negative when they overlap.
		internal static bool Overlap(Shape2D a, Shape2D b, out Vector2 point, out Vector2 normal, out float sep)
		{
			if (a.circle)
				return b.CircleHit(a.c, a.r, out point, out normal, out sep);
			if (b.circle)
			{
				bool hit = a.CircleHit(b.c, b.r, out point, out normal, out sep);
				normal = -normal;
				return hit;
			}
			point = normal = Vector2.zero;
			sep = 0f;
			float best = float.MaxValue;
			foreach (Shape2D s in new[] { a, b })
				foreach (Vector2[] e in s.segs)
				{
					Vector2 n = Normal(e[0], e[1]);
					float o = Mathf.Min(a.Project(n, Mathf.Max), b.Project(n, Mathf.Max)) - Mathf.Max(a.Project(n, Mathf.Min), b.Project(n, Mathf.Min));
					if (o < 0f)
						return false;
					if (o < best)
					{
						best = o;
						normal = n;
					}
				}
			sep = -best;
			Vector2 sum = Vector2.zero;
			int k = 0;
			foreach (Vector2[] e in a.segs)
				foreach (Vector2[] f in b.segs)
				{
					Vector2 ra = e[1] - e[0], rb = f[1] - f[0], q = f[0] - e[0];
					float d = ra.x * rb.y - ra.y * rb.x;
					if (Mathf.Abs(d) < 1e-9f)
						continue;
					float t = (q.x * rb.y - q.y * rb.x) / d, u = (q.x * ra.y - q.y * ra.x) / d;
					if (t >= 0f && t <= 1f && u >= 0f && u <= 1f)
					{
						sum += e[0] + ra * t;
						k++;
					}
				}
			if (k > 0)
				point = sum / k;
			else if (b.InsidePoly(a.segs[0][0]))
				point = a.c;
			else if (a.InsidePoly(b.segs[0][0]))
				point = b.c;
			else
				return false;
			if (Vector2.Dot(normal, a.c - b.c) < 0f)
				normal = -normal;
			return true;
		}

		float Project(Vector2 n, System.Func<float, float, float> pick)
		{
			float v = Vector2.Dot(segs[0][0], n);
			foreach (Vector2[] s in segs)
				v = pick(v, pick(Vector2.Dot(s[0], n), Vector2.Dot(s[1], n)));
			return v;
		}

		// Hit of a ray from o along d on a circle; a start within the slop counts only when moving toward the center.
		static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float R, out float t)
		{
			Vector2 m = o - c;
			float b = Vector2.Dot(m, d), disc = b * b - (m.sqrMagnitude - R * R);
			t = Mathf.Max(-b - Mathf.Sqrt(Mathf.Max(disc, 0f)), 0f);
			return b < 0f && disc >= 0f;
		}

		// Sweep of a circle (radius cr, 0 for a ray) from o along the unit direction d; t is the distance travelled to the hit.
		// A start overlapping deeper than the slop hits at 0 with the normal against d; a start touching within it hits only moving in.
		internal bool Cast(Vector2 o, Vector2 d, float cr, float maxT, out float t, out Vector2 point, out Vector2 normal)
		{
			float R = cr + r;
			Vector2 en;
			t = 0f;
			point = o;
			normal = -d;
			if (circle ? (o - c).magnitude < R - Slop : InsidePoly(o) || (o - Closest(o, out en)).magnitude < R - Slop)
				return true;
			float h;
			t = float.PositiveInfinity;
			if (circle && RayCircle(o, d, c, R, out h))
			{
				t = h;
				normal = (o + d * t - c).normalized;
			}
			foreach (Vector2[] e in segs)
			{
				Vector2 n = Normal(e[0], e[1]), ab = e[1] - e[0];
				if (Vector2.Dot(n, o - e[0]) < 0f)
					n = -n;
				float den = Vector2.Dot(d, n);
				if (den < 0f)
				{
					h = Mathf.Max(Vector2.Dot(o - e[0], n) - R, 0f) / -den;
					float u = Vector2.Dot(o + d * h - e[0], ab) / ab.sqrMagnitude;
					if (h < t && u >= 0f && u <= 1f)
					{
						t = h;
						normal = n;
					}
				}
				for (int i = 0; i < 2 && R > 0f; i++)
				{
					if (RayCircle(o, d, e[i], R, out h) && h < t)
					{
						t = h;
						normal = (o + d * h - e[i]).normalized;
					}
				}
			}
			point = o + d * t - normal * cr;
			return t <= maxT && !float.IsInfinity(t);
		}
	}
}
