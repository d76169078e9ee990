// Stand-in for FistVR.FVRFireArmRecoilProfile (skeleton: the real one cannot be had here).
using UnityEngine;

namespace FistVR
{
	public class FVRFireArmRecoilProfile : ScriptableObject
	{
		public float HorizontalRotPerShot;
		public float MaxHorizontalRot;
		public float MaxVerticalRot;
		public float VerticalRotPerShot;
		public float ZLinearMax;
		public float ZLinearPerShot;
	}
}
