// Stand-in for FistVR.MuzzleDevice (the host game cannot be had here): an attachment that registers with the gun it is
// mounted on, moves the gun's muzzle to its own Muzzle and hears each shot.
using UnityEngine;

namespace FistVR
{
	public class MuzzleDevice : FVRFireArmAttachment
	{
		public Transform Muzzle;

		public virtual void OnShot(FVRFireArm firearm, FVRTailSoundClass tailClass) { }

		public override void AttachToMount(FVRFireArmAttachmentMount m, bool playSound)
		{
			base.AttachToMount(m, playSound);
			FVRFireArm fa = GetRootObject() as FVRFireArm;
			if (fa != null) fa.RegisterMuzzleDevice(this);
		}

		public override void DetachFromMount()
		{
			FVRFireArm fa = GetRootObject() as FVRFireArm;
			if (fa != null) fa.DeRegisterMuzzleDevice(this);
			base.DetachFromMount();
		}
	}
}
