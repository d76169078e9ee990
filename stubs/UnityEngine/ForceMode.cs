// Stand-in for UnityEngine.ForceMode (the engine cannot be had here): the ways a force is applied to a body, with the engine's numbers.
namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
}
