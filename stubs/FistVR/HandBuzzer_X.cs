// Stand-in for FistVR.HandBuzzer_X (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class HandBuzzer_X
	{
		public BuzzProfile_X Buzz_BeginInteraction;
		public BuzzProfile_X Buzz_GunShot;
		public BuzzProfile_X Buzz_OnHoverInteractive;
		public BuzzProfile_X Buzz_OnHoverInventorySlot;
	}
}
