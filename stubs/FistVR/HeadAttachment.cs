// Stand-in for FistVR.HeadAttachment (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class HeadAttachment : FVRPhysicalObject
	{
		public FVRPhysicalObject.Axis MountArticulationAxis;
		public FVRPhysicalObject.InterpStyle MountArticulationInterp;
		public HeadAttachment.MountArticulationState MAState;
		public Transform MountArticulationTransform;
		public Vector2 MountArticulationValuesDownUp;
		public float m_mountArticulationLerp;
		public void SetArticulationState(HeadAttachment.MountArticulationState a0) { }
		public void Update() { }
		public enum MountArticulationState { MAState_Closed, MAState_Closing, MAState_Opened, MAState_Opening }
	}
}
