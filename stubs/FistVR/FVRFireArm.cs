// Stand-in for FistVR.FVRFireArm (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRFireArm : FVRPhysicalObject
	{
		public virtual void SetLoadedChambers(List<FireArmRoundClass> a0) { }
		public FVRFireArmMagazine Magazine;
		public FireArmRoundType RoundType;
		public GameObject Foregrip;
		public List<FVRFireArmChamber> FChambers;
		public List<MuzzleDevice> MuzzleDevices;
		public MuzzleBrake CurrentMuzzleBrake;
		public Suppressor CurrentSuppressor;
		public Transform StockPos;
		public bool HasActiveShoulderStock;
		public bool UsesMagazines;
		public Transform GetMuzzle() { return default(Transform); }
		public bool IsForegripStabilized() { return default(bool); }
		public bool IsShoulderStabilized() { return default(bool); }
		public bool IsTwoHandStabilized() { return default(bool); }
		public virtual List<FireArmRoundClass> GetChamberRoundList() { return default(List<FireArmRoundClass>); }
		public virtual Transform GetMagMountingTransform() { return default(Transform); }
		public virtual void LoadMag(FVRFireArmMagazine a0) { }
		public void DeRegisterMuzzleDevice(MuzzleDevice a0) { }
		public void Fire(FVRFireArmChamber a0, Transform a1, bool a2, float a3 = default(float), float a4 = default(float)) { }
		public void FireMuzzleSmoke() { }
		public void PlayAudioAsHandling(AudioEvent a0, Vector3 a1) { }
		public void PlayAudioEvent(FirearmAudioEventType a0, float a1 = default(float)) { }
		public void PlayAudioEventHandling(AudioEvent a0) { }
		public void PlayAudioGunShot(FVRFireArmRound a0, FVRSoundEnvironment a1, float a2 = default(float)) { }
		public void Recoil(bool a0, bool a1, bool a2, FVRFireArmRecoilProfile a3 = default(FVRFireArmRecoilProfile), float a4 = default(float)) { }
		public void RegisterMuzzleBrake(MuzzleBrake a0) { }
		public void RegisterSuppressor(Suppressor a0) { }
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
