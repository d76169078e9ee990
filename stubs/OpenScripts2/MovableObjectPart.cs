// Stand-in for FistVR.MovableObjectPart (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

namespace OpenScripts2
{
	public class MovableObjectPart : FVRInteractiveObject
	{
		public MovableObjectPart.State_X State;
		public bool IsClosed;
		public bool IsOpen;
		public enum State_X { None }
	}
}
