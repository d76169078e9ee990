// Stand-in for FistVR.FVRMeleeWeapon (skeleton: the real one cannot be had here).

namespace FistVR
{
	public class FVRMeleeWeapon : FVRPhysicalObject
	{
		public FVRObject IDSpawnedFrom;
	}
}
