// Stand-in for FistVR.AttachableFirearm (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class AttachableFirearm : MonoBehaviour
	{
		public AttachableFirearmPhysicalObject Attachment;
		public FVRFireArm OverrideFA;
		public FVRFireArmMagazine Magazine;
		public Vector3 m_recoilPoseHolderLocalPosStart;
		public float m_recoilLinearZ;
		public float m_recoilX;
		public float m_recoilY;
		public FVRFireArmRecoilProfile GetRecoilProfile() { return default(FVRFireArmRecoilProfile); }
		public Transform GetMuzzle() { return default(Transform); }
		public bool IsSuppressed() { return default(bool); }
		public virtual void Awake() { }
		public virtual void ProcessInput(FVRViveHand a0, bool a1, FVRInteractiveObject a2) { }
		public virtual void Update() { }
		public void DeRegisterMuzzleDevice(MuzzleDevice a0) { }
		// As FVRFireArm's: the magazine leaves the weapon, unparented with its rigidbody back.
		public void EjectMag(bool physicalRelease = false)
		{
			if (Magazine == null) return;
			FVRFireArmMagazine mag = Magazine;
			Magazine = null;
			mag.Release();
			PlayAudioEvent(FirearmAudioEventType.MagazineOut);
		}
		public void Fire(FVRFireArmChamber a0, Transform a1, bool a2, FVRFireArm a3, float a4 = default(float)) { }
		public void FireMuzzleSmoke() { }
		public void PlayAudioAsHandling(AudioEvent a0, Vector3 a1) { }
		public void PlayAudioEvent(FirearmAudioEventType a0, float a1 = default(float)) { }
		public void PlayAudioGunShot(FVRFireArmRound a0, FVRSoundEnvironment a1, float a2 = default(float)) { }
		public void Recoil(bool a0, FVRFireArm a1) { }
		public void RegisterMuzzleBrake(MuzzleBrake a0) { }
		public void RegisterMuzzleDevice(MuzzleDevice a0) { }
		public void RegisterSuppressor(Suppressor a0) { }
	}
}
