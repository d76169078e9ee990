// Stand-in for FistVR.AttachableMeleeWeapon (skeleton: the real one cannot be had here).

namespace FistVR
{
	public class AttachableMeleeWeapon : FVRFireArmAttachment
	{
	}
}
