// Stand-in for FistVR.FVRFireArmClip (skeleton: the real one cannot be had here).
using UnityEngine;

namespace FistVR
{
	public class FVRFireArmClip : FVRPhysicalObject
	{
		public FireArmRoundType RoundType;
		public Transform RoundEjectionPos;
	}
}
