// Stand-in for FistVR.BoltActionRifle (the host game cannot be had here): a bolt-action gun worked by its
// BoltActionRifle_Handle. Pulling the bolt back ejects the chamber (and cocks the hammer with CockType OnBack), running
// it forward again feeds a round from the magazine, closing it cocks with OnClose. A trigger pull with the bolt closed
// and the hammer cocked drops the hammer and fires the chamber. With a known CockType the Hammer is shown at
// HammerCocked/HammerUncocked (local z).
using System;
using UnityEngine;

namespace FistVR
{
	public class BoltActionRifle : FVRFireArm
	{
		public FVRFireArmChamber Chamber;
		public BoltActionRifle.HammerCockType CockType;
		public BoltActionRifle_Handle.BoltActionHandleState CurBoltHandleState;
		public Transform Hammer;
		public bool HasVisualHammer;
		public bool IsHammerCocked;
		public float BoltLerp;
		public float HammerCocked;
		public float HammerUncocked;

		public enum HammerCockType { OnBack, OnClose }

		public void CockHammer()
		{
			IsHammerCocked = true;
		}

		public void SetBolt(BoltActionRifle_Handle.BoltActionHandleState state, float lerp)
		{
			BoltActionRifle_Handle.BoltActionHandleState was = CurBoltHandleState;
			CurBoltHandleState = state;
			BoltLerp = lerp;
			if (state == BoltActionRifle_Handle.BoltActionHandleState.Rear && was != state)
			{
				PlayAudioEvent(FirearmAudioEventType.BoltSlideBack);
				if (Chamber != null && Chamber.IsFull) Chamber.EjectRound(Chamber.transform.position, transform.right, Vector3.zero, false);
				if (CockType == HammerCockType.OnBack) CockHammer();
			}
			else if (was == BoltActionRifle_Handle.BoltActionHandleState.Rear && state != was)
			{
				PlayAudioEvent(FirearmAudioEventType.BoltSlideForward);
				if (Chamber != null && !Chamber.IsFull && Magazine != null && Magazine.HasARound())
					Chamber.Autochamber(Magazine.RemoveRound(false).GetComponent<FVRFireArmRound>().RoundClass);
			}
			else if (state == BoltActionRifle_Handle.BoltActionHandleState.Forward && was != state && CockType == HammerCockType.OnClose)
			{
				CockHammer();
			}
		}

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			if (m_hasTriggeredUpSinceBegin && hand.Input.TriggerDown && IsHammerCocked
				&& CurBoltHandleState == BoltActionRifle_Handle.BoltActionHandleState.Forward)
			{
				IsHammerCocked = false;
				PlayAudioEvent(FirearmAudioEventType.HammerHit);
				if (Chamber != null && Chamber.IsFull && !Chamber.IsSpent && Chamber.Fire())
				{
					Fire(Chamber, GetMuzzle(), true, 1f, -1f);
					FireMuzzleSmoke();
					Recoil(IsTwoHandStabilized(), AltGrip != null, IsShoulderStabilized());
					PlayAudioGunShot(Chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment());
				}
			}
		}

		public override void FVRUpdate()
		{
			base.FVRUpdate();
			if (HasVisualHammer && Hammer != null && Enum.IsDefined(typeof(HammerCockType), CockType))
			{
				Vector3 p = Hammer.localPosition;
				p.z = IsHammerCocked ? HammerCocked : HammerUncocked;
				Hammer.localPosition = p;
			}
		}
	}
}
