// Stand-in for FistVR.ImpactType (skeleton: the real one cannot be had here).

namespace FistVR
{
	public enum ImpactType { FlyingDebris }
}
