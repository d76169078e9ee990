// Shape math of the physics stand-in: every collider is an oriented box (whose extents may be zero) grown by a radius, so
// spheres (a point grown), capsules (a segment grown), boxes and boxes swept by a sphere share one set of tests.
using UnityEngine;

namespace StandIn
{
	internal struct PhysicsShape
	{
		public Vector3 Center;
		public Quaternion Rotation;
		public Vector3 Half;
		public float Radius;

		public PhysicsShape(Vector3 center, Quaternion rotation, Vector3 half, float radius)
		{
			Center = center;
			Rotation = rotation;
			Half = half;
			Radius = radius;
		}

		public Vector3 ClosestOnCore(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(Rotation) * (p - Center);
			l = new Vector3(Mathf.Clamp(l.x, -Half.x, Half.x), Mathf.Clamp(l.y, -Half.y, Half.y), Mathf.Clamp(l.z, -Half.z, Half.z));
			return Center + Rotation * l;
		}

		// The point of the shape nearest to p (p itself when inside).
		public Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 c = ClosestOnCore(p);
			float d = (p - c).magnitude;
			return d <= Radius ? p : c + (p - c) * (Radius / d);
		}

		public Bounds Bounds
		{
			get
			{
				Vector3 ext = Vector3.one * Radius;
				for (int i = 0; i < 3; i++)
				{
					Vector3 axis = Vector3.zero;
					axis[i] = Half[i];
					axis = Rotation * axis;
					ext += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
				}
				return new Bounds(Center, ext * 2f);
			}
		}

		// Gap between the two surfaces (zero or less when they overlap), with the closest points of the two cores, found by
		// alternating projection (converges for convex shapes; overlapping cores meet in a common point).
		public static float Distance(PhysicsShape a, PhysicsShape b, out Vector3 pa, out Vector3 pb)
		{
			pa = a.ClosestOnCore(b.Center);
			pb = b.ClosestOnCore(pa);
			for (int i = 0; i < 64; i++)
			{
				Vector3 na = a.ClosestOnCore(pb);
				Vector3 nb = b.ClosestOnCore(na);
				bool done = (na - pa).sqrMagnitude < 1e-12f && (nb - pb).sqrMagnitude < 1e-12f;
				pa = na;
				pb = nb;
				if (done)
					break;
			}
			return (pa - pb).magnitude - a.Radius - b.Radius;
		}

		// Direction pointing from shape b out towards shape a, given their closest core points.
		public static Vector3 Normal(PhysicsShape a, PhysicsShape b, Vector3 pa, Vector3 pb)
		{
			Vector3 n = pa - pb;
			if (n.sqrMagnitude < 1e-10f)
				n = a.Center - b.ClosestOnCore(a.Center);
			if (n.sqrMagnitude < 1e-10f)
				n = a.Center - b.Center;
			return n.sqrMagnitude < 1e-10f ? Vector3.up : n.normalized;
		}

		// First entry of a ray (unit direction) into the shape within maxDistance; a ray starting inside does not hit.
		public bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Quaternion inv = Quaternion.Inverse(Rotation);
			Vector3 o = inv * (origin - Center);
			Vector3 d = inv * dir;
			int axis = -1, flat = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Half[i] > 0f)
					axis = i;
				else
					flat++;
			}
			bool hit = Radius > 0f && flat >= 2 ? RaySegment(o, d, axis < 0 ? 0 : axis, out distance, out normal) : RayBox(o, d, out distance, out normal);
			normal = Rotation * normal;
			return hit && distance <= maxDistance;
		}

		// Ray against the box grown by the radius as a sharp box (rounded edges are not modelled).
		bool RayBox(Vector3 o, Vector3 d, out float distance, out Vector3 normal)
		{
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			normal = Vector3.zero;
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				float e = Half[i] + Radius;
				if (Mathf.Abs(d[i]) < 1e-9f)
				{
					if (Mathf.Abs(o[i]) > e)
						return false;
					continue;
				}
				float t1 = (-e - o[i]) / d[i], t2 = (e - o[i]) / d[i];
				if (Mathf.Min(t1, t2) > enter)
				{
					enter = Mathf.Min(t1, t2);
					normal = Vector3.zero;
					normal[i] = d[i] > 0f ? -1f : 1f;
				}
				exit = Mathf.Min(exit, Mathf.Max(t1, t2));
			}
			distance = enter;
			return enter <= exit && enter >= 0f;
		}

		// Ray against a capsule (a sphere when the segment has no length) along local axis k.
		bool RaySegment(Vector3 o, Vector3 d, int k, out float distance, out Vector3 normal)
		{
			float h = Half[k], r = Radius;
			distance = float.PositiveInfinity;
			normal = Vector3.zero;
			Vector3 onAxis = Vector3.zero;
			onAxis[k] = Mathf.Clamp(o[k], -h, h);
			if ((o - onAxis).sqrMagnitude <= r * r)
				return false;
			Vector3 op = o, dp = d;
			op[k] = 0f;
			dp[k] = 0f;
			float a = Vector3.Dot(dp, dp), b = Vector3.Dot(op, dp), c = Vector3.Dot(op, op) - r * r;
			if (a > 1e-12f && b * b - a * c >= 0f)
			{
				float t = (-b - Mathf.Sqrt(b * b - a * c)) / a;
				if (t >= 0f && Mathf.Abs(o[k] + t * d[k]) <= h)
				{
					distance = t;
					normal = (op + dp * t) / r;
				}
			}
			for (int s = -1; s <= 1; s += 2)
			{
				Vector3 e = Vector3.zero;
				e[k] = s * h;
				Vector3 oc = o - e;
				float bb = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
				if (bb * bb - cc < 0f)
					continue;
				float t = -bb - Mathf.Sqrt(bb * bb - cc);
				if (t >= 0f && t < distance)
				{
					distance = t;
					normal = (oc + d * t) / r;
				}
			}
			return !float.IsPositiveInfinity(distance);
		}

		// Moves this shape along a unit direction until it touches the target (conservative advancement); a shape that
		// overlaps the target at the start does not hit it. The normal points from the target towards the moving shape.
		public bool Sweep(Vector3 dir, float maxDistance, PhysicsShape target, out float distance, out Vector3 point, out Vector3 normal)
		{
			PhysicsShape moving = this;
			distance = 0f;
			point = normal = Vector3.zero;
			for (int i = 0; i < 64 && distance <= maxDistance; i++)
			{
				Vector3 pa, pb;
				float gap = Distance(moving, target, out pa, out pb);
				if (gap <= 1e-4f)
				{
					normal = Normal(moving, target, pa, pb);
					point = target.ClosestPoint(pa);
					return i > 0;
				}
				distance += gap;
				moving.Center += dir * gap;
			}
			return false;
		}
	}
}
