// Stand-in for FistVR.FVRInteractiveObject (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRInteractiveObject : MonoBehaviour
	{
		public virtual void TestHandDistance() { }
		public Collider[] m_colliders;
		public FVRInteractiveObject.InterfaceControlType_X ControlType;
		public FVRViveHand m_hand;
		public GameObject UXGeo_Held;
		public GameObject UXGeo_Hover;
		public HandlingSound_X HandlingGrabSound;
		public HandlingSound_X HandlingReleaseSound;
		public Transform PoseOverride;
		public Transform PoseOverride_Touch;
		public Transform QBPoseOverride;
		public Vector3 m_handPos;
		public bool EndInteractionIfDistant;
		public bool IsSimpleInteract;
		public bool UseFilteredHandPosition;
		public bool UseFilteredHandRotation;
		public bool UseFilteredHandTransform;
		public bool UseGrabPointChild;
		public bool UseGripRotInterp;
		public bool UseSecondStepRotationFiltering;
		public bool m_hasTriggeredUpSinceBegin;
		public float EndInteractionDistance;
		public float PositionInterpSpeed;
		public float RotationInterpSpeed;
		public Transform Transform { get; set; }
		public bool IsHeld { get; set; }
		public bool IsHovered { get; set; }
		public Vector3 GetClosestValidPoint(Vector3 a0, Vector3 a1, Vector3 a2) { return default(Vector3); }
		public virtual bool IsInteractable() { return default(bool); }
		public virtual void Awake() { }
		public virtual void BeginInteraction(FVRViveHand a0) { }
		public virtual void EndInteraction(FVRViveHand a0) { }
		public virtual void FVRFixedUpdate() { }
		public virtual void FVRUpdate() { }
		public virtual void OnHoverEnd() { }
		public virtual void OnHoverStart() { }
		public virtual void Poke(FVRViveHand a0) { }
		public virtual void SimpleInteraction(FVRViveHand a0) { }
		public virtual void Start() { }
		public virtual void UpdateInteraction(FVRViveHand a0) { }
		public void ForceBreakInteraction() { }
		public enum InterfaceControlType_X { None }
	}
}
