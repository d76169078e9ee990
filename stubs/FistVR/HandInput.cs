// Stand-in for FistVR.HandInput (the host game cannot be had here): one hand's controller state. A run sets the buttons; each frame the hand fills the pose and velocities, makes the one-frame edges (…Down, TouchpadTouchUp) from changes of …Pressed/TouchpadTouched, and clears the edges after the frame.
using UnityEngine;

namespace FistVR
{
	public class HandInput
	{
		public Quaternion Rot = Quaternion.identity;
		public Vector2 TouchpadAxes;
		public Vector3 FilteredPos;
		public Vector3 Forward = Vector3.forward;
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
