// Stand-in for UnityEngine.Collider (the engine cannot be had here): a shape in the world that the physics stand-in
// (StandIn.PhysicsHost, UnityEngine.Physics) tests for contacts and queries. A plain Collider is a point at its transform.
using StandIn;

namespace UnityEngine
{
	public class Collider : Component
	{
		static int s_NextId;
		internal readonly int Id = ++s_NextId;

		public Collider()
		{
			PhysicsHost.Colliders.Add(this);
		}

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public Bounds bounds { get { return Shape.Bounds; } }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null)
						return rb;
				}
				return null;
			}
		}

		public Vector3 ClosestPoint(Vector3 a0)
		{
			return Shape.ClosestPoint(a0);
		}

		internal virtual PhysicsShape Shape
		{
			get { return new PhysicsShape(transform.position, transform.rotation, Vector3.zero, 0f); }
		}

		internal Vector3 WorldScale
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
			}
		}
	}
}
