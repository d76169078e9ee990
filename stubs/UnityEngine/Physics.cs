// Stand-in for UnityEngine.Physics (the engine cannot be had here): gravity, ignored collider pairs and the queries, run
// exactly against the live enabled colliders (StandIn.PhysicsShape); rays and casts starting inside a collider do not hit it.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);
		internal static readonly HashSet<long> Ignored = new HashSet<long>();

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static Collider[] OverlapSphere(Vector3 a0, float a1) { return OverlapSphere(a0, a1, -1, QueryTriggerInteraction.UseGlobal); }
		public static Collider[] OverlapSphere(Vector3 a0, float a1, int a2) { return OverlapSphere(a0, a1, a2, QueryTriggerInteraction.UseGlobal); }

		public static Collider[] OverlapSphere(Vector3 a0, float a1, int a2, QueryTriggerInteraction a3)
		{
			return Overlap(new PhysicsShape(a0, Quaternion.identity, Vector3.zero, a1), a2, a3).ToArray();
		}

		public static int OverlapBoxNonAlloc(Vector3 a0, Vector3 a1, Collider[] a2, Quaternion a3, int a4, QueryTriggerInteraction a5)
		{
			List<Collider> found = Overlap(new PhysicsShape(a0, a3, a1, 0f), a4, a5);
			int n = Mathf.Min(found.Count, a2.Length);
			found.CopyTo(0, a2, 0, n);
			return n;
		}

		public static bool Raycast(Vector3 a0, Vector3 a1, out RaycastHit a2, float a3) { return Raycast(a0, a1, out a2, a3, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }
		public static bool Raycast(Vector3 a0, Vector3 a1, out RaycastHit a2, float a3, int a4) { return Raycast(a0, a1, out a2, a3, a4, QueryTriggerInteraction.UseGlobal); }

		public static bool Raycast(Vector3 a0, Vector3 a1, out RaycastHit a2, float a3, int a4, QueryTriggerInteraction a5)
		{
			List<RaycastHit> hits = Cast(a0, a1, a3, a4, a5, 0f, 0f, Quaternion.identity);
			a2 = hits.Count > 0 ? hits[0] : default(RaycastHit);
			return hits.Count > 0;
		}

		public static bool Linecast(Vector3 a0, Vector3 a1, out RaycastHit a2, int a3, QueryTriggerInteraction a4)
		{
			return Raycast(a0, a1 - a0, out a2, (a1 - a0).magnitude, a3, a4);
		}

		/// <summary>
		/// Hits come back sorted nearest first here, while Unity gives RaycastAll results in no
		/// defined order.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray a0, float a1, int a2, QueryTriggerInteraction a3)
		{
			return Cast(a0.origin, a0.direction, a1, a2, a3, 0f, 0f, Quaternion.identity).ToArray();
		}

		public static bool CapsuleCast(Vector3 a0, Vector3 a1, float a2, Vector3 a3, out RaycastHit a4, float a5, int a6, QueryTriggerInteraction a7)
		{
			List<RaycastHit> hits = Cast((a0 + a1) * 0.5f, a3, a5, a6, a7, a2, (a1 - a0).magnitude * 0.5f, Quaternion.FromToRotation(Vector3.up, a1 - a0));
			a4 = hits.Count > 0 ? hits[0] : default(RaycastHit);
			return hits.Count > 0;
		}

		public static void IgnoreCollision(Collider a0, Collider a1, bool a2)
		{
			if (a2)
				Ignored.Add(PairKey(a0, a1));
			else
				Ignored.Remove(PairKey(a0, a1));
		}

		internal static long PairKey(Collider a, Collider b)
		{
			return a.Id < b.Id ? (long)a.Id << 32 | (uint)b.Id : (long)b.Id << 32 | (uint)a.Id;
		}

		/// <summary>
		/// UseGlobal reports triggers just as Collide does here, whereas Unity follows
		/// Physics.queriesHitTriggers, which is true by default and which this stub does not have.
		/// </summary>
		static bool Queryable(Collider c, int mask, QueryTriggerInteraction q)
		{
			return PhysicsHost.Live(c) && (mask & 1 << c.gameObject.layer) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);
		}

		static List<Collider> Overlap(PhysicsShape shape, int mask, QueryTriggerInteraction q)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in PhysicsHost.Colliders.ToArray())
			{
				Vector3 pa, pb;
				if (Queryable(c, mask, q) && PhysicsShape.Distance(shape, c.Shape, out pa, out pb) <= 0f)
					found.Add(c);
			}
			return found;
		}

		// Hits of a ray (radius 0), or of a capsule (radius, half length along rotation's up) swept along dir, nearest first.
		static List<RaycastHit> Cast(Vector3 origin, Vector3 dir, float maxDistance, int mask, QueryTriggerInteraction q, float radius, float halfLength, Quaternion rotation)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			dir = dir.normalized;
			PhysicsShape moving = new PhysicsShape(origin, rotation, new Vector3(0f, halfLength, 0f), radius);
			foreach (Collider c in PhysicsHost.Colliders.ToArray())
			{
				if (!Queryable(c, mask, q))
					continue;
				float distance;
				Vector3 point, normal;
				PhysicsShape target = c.Shape;
				bool hit;
				if (halfLength > 0f)
					hit = moving.Sweep(dir, maxDistance, target, out distance, out point, out normal);
				else
				{
					target.Radius += radius;
					hit = target.Raycast(origin, dir, maxDistance, out distance, out normal);
					point = origin + dir * distance - normal * radius;
				}
				if (hit)
					hits.Add(new RaycastHit { collider = c, point = point, normal = normal, distance = distance });
			}
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits;
		}
	}
}
