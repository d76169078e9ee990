// Stand-in for UnityEngine.RigidbodyInterpolation (the engine cannot be had here): how a body's drawn pose is smoothed (no effect here).
namespace UnityEngine
{
	public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
}
