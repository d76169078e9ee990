// Stand-in for UnityEngine.CollisionDetectionMode (the engine cannot be had here): how a body is tested for contacts (the physics stand-in tests all modes alike).
namespace UnityEngine
{
	public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
}
