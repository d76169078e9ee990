// Stand-in for UnityEngine.BoxCollider (the engine cannot be had here): a box of the given size in its transform's space.
using StandIn;

namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override PhysicsShape Shape
		{
			get { return new PhysicsShape(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size, WorldScale) * 0.5f, 0f); }
		}
	}
}
