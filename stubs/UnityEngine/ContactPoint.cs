// Stand-in for UnityEngine.ContactPoint (the engine cannot be had here): one point of a contact, filled by the physics stand-in.
namespace UnityEngine
{
	public struct ContactPoint
	{
		public Collider otherCollider { get; set; }
		public Collider thisCollider { get; set; }
		public Vector3 normal { get; set; }
		public Vector3 point { get; set; }
	}
}
