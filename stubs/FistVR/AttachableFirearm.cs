// Stand-in for FistVR.AttachableFirearm (the host game cannot be had here): the gun of an underbarrel weapon. Its
// Attachment (the physical part) hands it the holding hand's input (ProcessInput). It fires a chamber from its muzzle
// (the last muzzle device registered to it, else MuzzlePos), plays its sounds, recoils (through the host gun when fired
// from the interface on it, else on its own), and takes a magazine of its RoundType held to its MagazineMountPos.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class AttachableFirearm : MonoBehaviour
	{
		public AttachableFirearmPhysicalObject Attachment;
		public FVRFireArm OverrideFA;
		public FVRFireArmMagazine Magazine;
		public FireArmRoundType RoundType;
		public Transform MagazineMountPos;
		public Transform MuzzlePos;
		public FVRFireArmRecoilProfile RecoilProfile;
		public List<MuzzleDevice> MuzzleDevices = new List<MuzzleDevice>();
		public Suppressor CurrentSuppressor;
		public MuzzleBrake CurrentMuzzleBrake;
		public Vector3 m_recoilPoseHolderLocalPosStart;
		public float m_recoilLinearZ;
		public float m_recoilX;
		public float m_recoilY;

		public virtual void Awake()
		{
			if (Attachment != null) Attachment.FA = this;
		}

		public virtual void ProcessInput(FVRViveHand hand, bool fromInterface, FVRInteractiveObject o) { }
		public virtual void Update() { }

		public FVRFireArmRecoilProfile GetRecoilProfile() { return RecoilProfile; }
		public bool IsSuppressed() { return CurrentSuppressor != null; }

		public Transform GetMuzzle()
		{
			if (MuzzleDevices.Count > 0)
			{
				MuzzleDevice d = MuzzleDevices[MuzzleDevices.Count - 1];
				return d.Muzzle != null ? d.Muzzle : d.transform;
			}
			return MuzzlePos != null ? MuzzlePos : transform;
		}

		// The gun at the bottom of the mount chain it sits on, if any.
		internal FVRFireArm HostFireArm()
		{
			return Attachment != null && Attachment.curMount != null ? Attachment.GetRootObject() as FVRFireArm : null;
		}

		public void RegisterMuzzleDevice(MuzzleDevice d) { if (!MuzzleDevices.Contains(d)) MuzzleDevices.Add(d); }
		public void DeRegisterMuzzleDevice(MuzzleDevice d) { MuzzleDevices.Remove(d); }
		public void RegisterSuppressor(Suppressor s) { CurrentSuppressor = s; }
		public void RegisterMuzzleBrake(MuzzleBrake b) { CurrentMuzzleBrake = b; }

		public void LoadMag(FVRFireArmMagazine mag)
		{
			if (Magazine != null) return;
			Magazine = mag;
			mag.Load(this);
			PlayAudioEvent(FirearmAudioEventType.MagazineIn);
		}

		// As FVRFireArm's: the magazine leaves the weapon, unparented with its rigidbody back.
		public void EjectMag(bool physicalRelease = false)
		{
			if (Magazine == null) return;
			FVRFireArmMagazine mag = Magazine;
			Magazine = null;
			mag.Release();
			PlayAudioEvent(FirearmAudioEventType.MagazineOut);
		}

		// The shot itself (haptics, recoil and the scene's alert are the caller's); fa is the gun it is fired for.
		public void Fire(FVRFireArmChamber chamber, Transform muzzle, bool doBuzz, FVRFireArm fa, float velMult = 1f)
		{
			FVRFireArmRound round = chamber.GetRound();
			StandIn.Host.Print("Shot: " + name + " fires " + (round != null ? round.RoundClass.ToString() : "a round") + " from " + muzzle.position + " toward " + muzzle.forward + (fa != null ? " for " + fa.name : ""));
		}

		public void FireMuzzleSmoke()
		{
			StandIn.Host.Print("Effect: " + name + " muzzle smoke at " + GetMuzzle().position);
		}

		public void Recoil(bool fromInterface, FVRFireArm fa)
		{
			if (fromInterface && fa != null)
				fa.Recoil(fa.IsTwoHandStabilized(), fa.IsForegripStabilized(), fa.IsShoulderStabilized(), RecoilProfile);
			else
				StandIn.Host.Print("Recoil: " + name);
		}

		public void PlayAudioAsHandling(AudioEvent e, Vector3 pos)
		{
			if (e != null) SM.PlayGenericSound(e, pos);
		}

		public void PlayAudioEvent(FirearmAudioEventType type, float pitch = 1f)
		{
			StandIn.Host.Print("Sound: " + name + " " + type + " at " + transform.position);
		}

		public void PlayAudioGunShot(FVRFireArmRound round, FVRSoundEnvironment env, float mult = 1f)
		{
			StandIn.Host.Print("Sound: " + name + (CurrentSuppressor != null ? " suppressed gunshot" : " gunshot") + " at " + GetMuzzle().position);
		}
	}
}
