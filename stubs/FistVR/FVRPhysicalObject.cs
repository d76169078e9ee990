// Stand-in for FistVR.FVRPhysicalObject (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRPhysicalObject : FVRInteractiveObject
	{
		public CollisionSound_X CollisionSound;
		public FVRAlternateGrip AltGrip;
		public FVRObject ObjectWrapper;
		public FVRPhysicalObject.FVRPhysicalObjectSize Size;
		public FVRPhysicalObject.QBSlotType_X QBSlotType;
		public FVRQuickBeltSlot QuickbeltSlot;
		public FVRQuickBeltSlot[] Slots;
		public HandlingSound_X HandlingReleaseIntoSlotSound;
		public MeleeParams_X MP;
		public Quaternion PivotLockRot;
		public Rigidbody RootRigidbody;
		public Rigidbody[] DependantRBs;
		public Vector3 PivotLockPos;
		public bool DistantGrabbable;
		public bool DoesQuickbeltSlotFollowHead;
		public bool DoesReleaseAddVelocity;
		public bool DoesReleaseOverrideVelocity;
		public bool Harnessable;
		public bool IsDebug;
		public bool IsInWater;
		public bool IsKinematicLocked;
		public bool IsPickUpLocked;
		public bool IsPivotLocked;
		public bool OverridesObjectToHand;
		public bool SpawnLockable;
		public bool UsesGravity;
		public bool m_isHardnessed;
		public bool m_isSpawnLock;
		public float MoveIntensity;
		public float RotIntensity;
		public float ThrowAngMultiplier;
		public float ThrowVelMultiplier;
		public bool IsAltHeld { get; set; }
		public Vector3 GetHandPosWorld() { return default(Vector3); }
		public virtual bool IsDistantGrabbable() { return default(bool); }
		public virtual void EndInteractionIntoInventorySlot(FVRViveHand a0, FVRQuickBeltSlot a1) { }
		public virtual void OnCollisionEnter(Collision a0) { }
		public virtual void OnDestroy() { }
		public virtual void SetQuickBeltSlot(FVRQuickBeltSlot a0) { }
		public void ClearQuickbeltState() { }
		public void RecoverDrag() { }
		public void RecoverRigidbody() { }
		public void SetAllCollidersToLayer(bool a0, string a1) { }
		public void SetAnimatedComponent(Transform a0, float a1, FVRPhysicalObject.InterpStyle a2, FVRPhysicalObject.Axis a3) { }
		public void SetIsKinematicLocked(bool a0) { }
		public void StoreAndDestroyRigidbody() { }
		public enum Axis { X, Y, Z }
		public enum FVRPhysicalObjectSize { CantCarryBig, Medium }
		public enum InterpStyle { Rotation, Translate }
		public enum QBSlotType_X { None }
	}
}
