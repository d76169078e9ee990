// Stand-in for FistVR.Revolver (the host game cannot be had here): a double-action revolver; a full trigger pull (after
// a reset) fires the chamber under the hammer and turns the cylinder, only with the cylinder arm locked; the cylinder
// release (B/Y, or touchpad left) swings the arm out or back on the next frame; swung out and pointed up it ejects once.
// EjectChambers hands the rounds out in the cylinder item IM.OD[Cylinder.SpeedLoaderID] if that is set, else loose.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class Revolver : FVRFireArm
	{
		public FVRFireArmChamber[] Chambers;
		public RevolverCylinder Cylinder;
		public Transform CylinderArm;
		public bool IsDoubleActionTrigger;
		private bool m_isCylinderArmLocked = true;
		private bool m_wasCylinderArmLocked = true;
		private bool m_hasEjectedSinceOpening;
		private bool m_isCylinderReleasePressed;
		private bool m_hasTriggerReset = true;
		private int m_curChamber;

		internal bool IsCylinderArmOpen { get { return !m_isCylinderArmLocked; } }

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			if (m_isCylinderReleasePressed)
				m_isCylinderArmLocked = !m_isCylinderArmLocked;
			m_isCylinderReleasePressed = hand.IsInStreamlinedMode ? hand.Input.BYButtonDown
				: hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) < 45f;
			float trigger = m_hasTriggeredUpSinceBegin ? hand.Input.TriggerFloat : 0f;
			if (trigger < 0.2f)
				m_hasTriggerReset = true;
			else if (trigger > 0.9f && m_hasTriggerReset && m_isCylinderArmLocked && Chambers.Length > 0)
			{
				m_hasTriggerReset = false;
				PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);
				FVRFireArmChamber chamber = Chambers[m_curChamber];
				if (chamber.Fire())
				{
					Fire(chamber, GetMuzzle(), true, 1f, -1f);
					PlayAudioGunShot(chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);
				}
				m_curChamber = (m_curChamber + 1) % Chambers.Length;
			}
		}

		public override void FVRUpdate()
		{
			base.FVRUpdate();
			if (m_isCylinderArmLocked != m_wasCylinderArmLocked)
			{
				m_wasCylinderArmLocked = m_isCylinderArmLocked;
				m_hasEjectedSinceOpening = false;
				if (CylinderArm != null)
					CylinderArm.localEulerAngles = m_isCylinderArmLocked ? Vector3.zero : new Vector3(0f, 0f, 45f);
				for (int i = 0; i < Chambers.Length; i++)
					Chambers[i].IsAccessible = !m_isCylinderArmLocked;
				PlayAudioEvent(m_isCylinderArmLocked ? FirearmAudioEventType.BreachClose : FirearmAudioEventType.BreachOpen, 1f);
			}
			if (!m_isCylinderArmLocked && !m_hasEjectedSinceOpening && Vector3.Angle(transform.forward, Vector3.up) < 45f)
			{
				m_hasEjectedSinceOpening = true;
				EjectChambers();
			}
		}

		public void EjectChambers()
		{
			Speedloader carrier = null;
			FVRObject item;
			if (Cylinder != null && !string.IsNullOrEmpty(Cylinder.SpeedLoaderID) && IM.OD != null && IM.OD.TryGetValue(Cylinder.SpeedLoaderID, out item))
			{
				carrier = Instantiate(item.GetGameObject(), Cylinder.transform.position, Cylinder.transform.rotation).GetComponent<Speedloader>();
				for (int i = 0; i < carrier.Chambers.Count; i++)
					carrier.Chambers[i].Unload();
			}
			for (int i = 0; i < Chambers.Length; i++)
			{
				FVRFireArmChamber chamber = Chambers[i];
				if (!chamber.IsFull)
					continue;
				if (carrier != null && i < carrier.Chambers.Count)
				{
					carrier.Chambers[i].Load(chamber.GetRound().RoundClass, false);
					carrier.Chambers[i].IsSpent = chamber.IsSpent;
					carrier.Chambers[i].UpdateViz();
					chamber.Unload();
				}
				else
					chamber.EjectRound(chamber.transform.position, -transform.forward, Vector3.zero, false);
			}
			if (Cylinder != null)
				Cylinder.HasSpeedLoadedIn = false;
			PlayAudioEvent(FirearmAudioEventType.MagazineOut, 1f);
		}

		public override List<FireArmRoundClass> GetChamberRoundList()
		{
			List<FireArmRoundClass> list = new List<FireArmRoundClass>();
			for (int i = 0; i < Chambers.Length; i++)
				if (Chambers[i].IsFull)
					list.Add(Chambers[i].GetRound().RoundClass);
			return list.Count > 0 ? list : null;
		}
	}
}
