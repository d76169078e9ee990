// Stand-in for FistVR.HandInput (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class HandInput
	{
		public Quaternion Rot;
		public Vector2 TouchpadAxes;
		public Vector3 FilteredPos;
		public Vector3 Forward;
		public Vector3 Pos;
		public Vector3 VelAngularLocal;
		public Vector3 VelLinearWorld;
		public bool AXButtonDown;
		public bool AXButtonPressed;
		public bool BYButtonDown;
		public bool BYButtonPressed;
		public bool GripPressed;
		public bool IsGrabbing;
		public bool TouchpadDown;
		public bool TouchpadPressed;
		public bool TouchpadTouchUp;
		public bool TouchpadTouched;
		public bool TriggerDown;
		public bool TriggerPressed;
		public float TriggerFloat;
	}
}
