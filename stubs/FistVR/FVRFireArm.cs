// Stand-in for FistVR.FVRFireArm (the host game cannot be had here): a gun. It takes a magazine held to its mag well
// (GetMagMountingTransform) and ejects it, fires a chamber (a line, a buzz in the holding hand; each muzzle device
// hears the shot; the scene is told), recoils and plays its sounds (the report suppressed with a suppressor on). Its
// muzzle is the last muzzle device's, else MuzzlePos.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class FVRFireArm : FVRPhysicalObject
	{
		public FVRFireArmMagazine Magazine;
		public FireArmRoundType RoundType;
		public GameObject Foregrip;
		public List<FVRFireArmChamber> FChambers = new List<FVRFireArmChamber>();
		public List<MuzzleDevice> MuzzleDevices = new List<MuzzleDevice>();
		public MuzzleBrake CurrentMuzzleBrake;
		public Suppressor CurrentSuppressor;
		public Transform MuzzlePos;
		public Transform MagazineMountPos;
		public Transform StockPos;
		public bool HasActiveShoulderStock;
		public bool UsesMagazines;

		public Transform GetMuzzle()
		{
			if (MuzzleDevices.Count > 0)
			{
				MuzzleDevice d = MuzzleDevices[MuzzleDevices.Count - 1];
				return d.Muzzle != null ? d.Muzzle : d.transform;
			}
			return MuzzlePos != null ? MuzzlePos : transform;
		}

		public virtual Transform GetMagMountingTransform()
		{
			return MagazineMountPos != null ? MagazineMountPos : transform;
		}

		// Held with its stock within 0.25 m of the player's head.
		public bool IsShoulderStabilized()
		{
			FVRPlayerBody body = GM.CurrentPlayerBody;
			return m_hand != null && HasActiveShoulderStock && StockPos != null && body != null && body.Head != null
				&& Vector3.Distance(StockPos.position, body.Head.position) < 0.25f;
		}

		// Held, with the other hand empty and within 0.25 m of the gun.
		public bool IsTwoHandStabilized()
		{
			if (m_hand == null || m_hand.OtherHand == null || m_hand.OtherHand.CurrentInteractable != null) return false;
			return Vector3.Distance(m_hand.OtherHand.transform.position, transform.position) < 0.25f;
		}

		public bool IsForegripStabilized()
		{
			return AltGrip != null && AltGrip.m_hand != null;
		}

		// The classes of the live rounds in FChambers, and loading them back in order.
		public virtual List<FireArmRoundClass> GetChamberRoundList()
		{
			List<FireArmRoundClass> list = new List<FireArmRoundClass>();
			foreach (FVRFireArmChamber c in FChambers)
				if (c.IsFull && !c.IsSpent) list.Add(c.GetRound().RoundClass);
			return list;
		}

		public virtual void SetLoadedChambers(List<FireArmRoundClass> rounds)
		{
			for (int i = 0; i < rounds.Count && i < FChambers.Count; i++) FChambers[i].Autochamber(rounds[i]);
		}

		public virtual void LoadMag(FVRFireArmMagazine mag)
		{
			if (Magazine != null) return;
			Magazine = mag;
			mag.Load(this);
			PlayAudioEvent(FirearmAudioEventType.MagazineIn);
		}

		public void EjectMag(bool physicalRelease = false)
		{
			if (Magazine == null) return;
			FVRFireArmMagazine mag = Magazine;
			Magazine = null;
			mag.Release();
			PlayAudioEvent(FirearmAudioEventType.MagazineOut);
		}

		public void RegisterMuzzleDevice(MuzzleDevice d)
		{
			if (!MuzzleDevices.Contains(d)) MuzzleDevices.Add(d);
			if (d is Suppressor) RegisterSuppressor((Suppressor)d);
			else if (d is MuzzleBrake) RegisterMuzzleBrake((MuzzleBrake)d);
		}

		public void DeRegisterMuzzleDevice(MuzzleDevice d)
		{
			MuzzleDevices.Remove(d);
			if (CurrentSuppressor == d) CurrentSuppressor = null;
			if (CurrentMuzzleBrake == d) CurrentMuzzleBrake = null;
		}

		public void RegisterSuppressor(Suppressor s) { CurrentSuppressor = s; }
		public void RegisterMuzzleBrake(MuzzleBrake b) { CurrentMuzzleBrake = b; }

		public void Fire(FVRFireArmChamber chamber, Transform muzzle, bool doBuzz, float velMult = 1f, float rangeOverride = -1f)
		{
			FVRFireArmRound round = chamber.GetRound();
			StandIn.Host.Print("Shot: " + name + " fires " + (round != null ? round.RoundClass.ToString() : "a round") + " from " + muzzle.position + " toward " + muzzle.forward);
			if (doBuzz && m_hand != null) m_hand.Buzz(m_hand.Buzzer.Buzz_GunShot);
			for (int i = 0; i < MuzzleDevices.Count; i++) MuzzleDevices[i].OnShot(this, FVRTailSoundClass.None);
			if (GM.CurrentSceneSettings != null) GM.CurrentSceneSettings.OnShotFired(this);
		}

		public void FireMuzzleSmoke()
		{
			StandIn.Host.Print("Effect: " + name + " muzzle smoke at " + GetMuzzle().position);
		}

		public void Recoil(bool twoHandStabilized, bool foregripStabilized, bool shoulderStabilized, FVRFireArmRecoilProfile profile = null, float mult = 1f)
		{
			StandIn.Host.Print("Recoil: " + name + " (two-hand " + twoHandStabilized + ", foregrip " + foregripStabilized + ", shoulder " + shoulderStabilized + ")");
		}

		public void PlayAudioEvent(FirearmAudioEventType type, float pitch = 1f)
		{
			StandIn.Host.Print("Sound: " + name + " " + type + " at " + transform.position);
		}

		public void PlayAudioEventHandling(AudioEvent e)
		{
			PlayAudioAsHandling(e, transform.position);
		}

		public void PlayAudioAsHandling(AudioEvent e, Vector3 pos)
		{
			if (e != null) SM.PlayGenericSound(e, pos);
		}

		public void PlayAudioGunShot(FVRFireArmRound round, FVRSoundEnvironment env, float mult = 1f)
		{
			StandIn.Host.Print("Sound: " + name + (CurrentSuppressor != null ? " suppressed gunshot" : " gunshot") + " at " + GetMuzzle().position);
		}

		public class GasOutEffect
		{
			public GameObject EffectPrefab;
			public ParticleSystem PSystem;
			public Transform Parent;
			public bool FollowsMuzzle;
			public void AddGas(bool a0) { }
			public void GasUpdate(bool a0) { }
		}
	}
}
