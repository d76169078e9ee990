// Stand-in for FistVR.AudioEvent (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class AudioEvent
	{
		public Vector2 PitchRange;
		public Vector2 VolumeRange;
	}
}
