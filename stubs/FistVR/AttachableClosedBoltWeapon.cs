// Stand-in for FistVR.AttachableClosedBoltWeapon (the host game cannot be had here): an underbarrel gun with a closed
// Bolt and one Chamber. A trigger pull (after the trigger was let up since the grab) with the bolt home fires the
// chambered round for the gun it is mounted on (or OverrideFA), recoils, restarts m_timeSinceFiredShot from 0 and sends
// the bolt back. ReleaseMag drops the magazine. IsBoltCatchButtonHeld lasts the frame it is set in.
using UnityEngine;

namespace FistVR
{
	public class AttachableClosedBoltWeapon : AttachableFirearm
	{
		public AttachableClosedBolt Bolt;
		public ClosedBoltHandle Handle;
		public FVRFireArmChamber Chamber;
		public bool HasBoltCatchButton;
		public bool IsBoltCatchButtonHeld;
		public float m_timeSinceFiredShot = 1f;

		public override void ProcessInput(FVRViveHand hand, bool fromInterface, FVRInteractiveObject o)
		{
			base.ProcessInput(hand, fromInterface, o);
			if (o != null && o.m_hasTriggeredUpSinceBegin && hand.Input.TriggerDown)
				Fire(fromInterface);
		}

		private void Fire(bool fromInterface)
		{
			if (Bolt != null && Bolt.CurPos != AttachableClosedBolt.BoltPos.Forward) return;
			if (Chamber == null || !Chamber.Fire())
			{
				PlayAudioEvent(FirearmAudioEventType.HammerHit);
				return;
			}
			FVRFireArm fa = OverrideFA != null ? OverrideFA : HostFireArm();
			Fire(Chamber, GetMuzzle(), true, fa);
			PlayAudioGunShot(Chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment());
			Recoil(fromInterface, fa);
			m_timeSinceFiredShot = 0f;
			if (Bolt != null) Bolt.ImpartFiringImpulse();
		}

		public override void Update()
		{
			base.Update();
			m_timeSinceFiredShot += Time.deltaTime;
		}

		private void LateUpdate()
		{
			IsBoltCatchButtonHeld = false;
		}

		public void ReleaseMag() { EjectMag(false); }
	}
}
