// Stand-in for UnityEngine.CapsuleCollider (the engine cannot be had here): a capsule along local X, Y or Z (direction 0/1/2)
// in its transform's space; the radius scales with the larger of the two other scale components.
using StandIn;

namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override PhysicsShape Shape
		{
			get
			{
				Vector3 s = WorldScale;
				float r = radius * Mathf.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
				Vector3 half = Vector3.zero;
				half[direction] = Mathf.Max(0f, height * s[direction] * 0.5f - r);
				return new PhysicsShape(transform.TransformPoint(center), transform.rotation, half, r);
			}
		}
	}
}
