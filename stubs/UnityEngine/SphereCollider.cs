// Stand-in for UnityEngine.SphereCollider (the engine cannot be had here): a ball in its transform's space, its radius scaled by the largest scale component.
using StandIn;

namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override PhysicsShape Shape
		{
			get
			{
				Vector3 s = WorldScale;
				return new PhysicsShape(transform.TransformPoint(center), transform.rotation, Vector3.zero, radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
			}
		}
	}
}
