// Stand-in for FistVR.FirearmAudioEventType (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public enum FirearmAudioEventType { BoltRelease, BoltSlideBack, BoltSlideBackHeld, BoltSlideForward, BoltSlideForwardHeld, BreachClose, BreachOpen, CatchOnSmack, ChamberManual, FireSelector, HammerHit, HandleBack, HandleForward, HandleGrab, MagazineIn, MagazineOut, Prefire, TriggerReset }
}
