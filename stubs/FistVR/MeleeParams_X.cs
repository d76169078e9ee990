// Stand-in for the host game's melee settings of a physical object (the host game cannot be had here; callers reach it only as
// FVRPhysicalObject.MP): a held melee weapon that can stab and hits something point first (along its forward axis, at StabSpeed
// or more) is stuck in it: IsJointedToObject turns on and the stab is printed.
using UnityEngine;

namespace FistVR
{
	[System.Serializable]
	public class MeleeParams_X
	{
		public Transform EndPoint;
		public bool IsJointedToObject;
		public bool IsMeleeWeapon;
		public bool CanNewStab;
		public float BladeLength;
		public float StabSpeed = 1f;

		internal void OnCollision(FVRPhysicalObject weapon, Collision col)
		{
			if (!IsMeleeWeapon || !CanNewStab || IsJointedToObject || !weapon.IsHeld) return;
			if (Vector3.Dot(-col.relativeVelocity, weapon.transform.forward) < StabSpeed) return;
			IsJointedToObject = true;
			StandIn.Host.Print("Melee: " + weapon.name + " stabs into " + col.gameObject.name);
		}
	}
}
