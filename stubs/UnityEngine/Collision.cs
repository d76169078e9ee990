// Stand-in for UnityEngine.Collision (the engine cannot be had here): what one side of a contact is told about the other,
// filled by the physics stand-in (gameObject/transform are the other's body's when it has one, else its collider's).
namespace UnityEngine
{
	public class Collision
	{
		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; }
		public GameObject gameObject { get; set; }
		public Transform transform { get; set; }
		public Vector3 relativeVelocity { get; set; }
	}
}
