// Stand-in for UnityEngine.RaycastHit (the engine cannot be had here): what a physics query hit, filled by UnityEngine.Physics.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 normal { get; set; }
		public Vector3 point { get; set; }
		public float distance { get; set; }
	}
}
