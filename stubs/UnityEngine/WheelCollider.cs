// Stand-in for UnityEngine.WheelCollider (the engine cannot be had here): no suspension or tyre model; the wheel's pose is its transform's.
namespace UnityEngine
{
	public class WheelCollider : Collider
	{
		public void GetWorldPose(out Vector3 a0, out Quaternion a1)
		{
			a0 = transform.position;
			a1 = transform.rotation;
		}
	}
}
