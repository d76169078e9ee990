// Stand-in for FistVR.Speedloader (the host game cannot be had here): a carrier of SpeedloaderChambers; held and touching an
// open revolver cylinder of its round type loads that cylinder's empty chambers from it, and touching a revolving
// shotgun's reload well (tagged FVRFireArmReloadTriggerWell) fits it there as the gun's cylinder.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class Speedloader : FVRPhysicalObject
	{
		public List<SpeedloaderChamber> Chambers = new List<SpeedloaderChamber>();
		public Speedloader.SpeedLoaderType_X SLType;
		public SpeedloaderProfile_X ProfileOverride;
		public bool CanManuallyEjectRounds;
		public bool IgnoreAlignmentCheck;
		public bool InjectsOnInsertion;
		public bool IsPretendingToBeAMagazine;
		public float forwardEjectionDisplacement;
		public enum SpeedLoaderType_X { None }

		private void OnTriggerEnter(Collider c)
		{
			if (!IsHeld || Chambers.Count == 0)
				return;
			RevolverCylinder cyl = c.GetComponentInParent<RevolverCylinder>();
			if (cyl != null)
			{
				if (cyl.IsInteractable() && cyl.Revolver.RoundType == Chambers[0].Type)
				{
					cyl.Revolver.PlayAudioEvent(FirearmAudioEventType.MagazineIn, 1f);
					cyl.LoadFromSpeedLoader(this);
				}
				return;
			}
			RevolvingShotgunTrigger well = c.GetComponentInParent<RevolvingShotgunTrigger>();
			if (well == null || well.Shotgun == null || !c.CompareTag("FVRFireArmReloadTriggerWell"))
				return;
			RevolvingShotgun gun = well.Shotgun;
			if (!gun.CylinderLoaded && gun.EjectDelay <= 0f && gun.SLType == SLType && gun.RoundType == Chambers[0].Type)
			{
				gun.LoadCylinder(this);
				if (m_hand != null)
					m_hand.ForceSetInteractable(null);
				Destroy(gameObject);
			}
		}
	}
}
