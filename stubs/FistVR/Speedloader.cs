// Stand-in for FistVR.Speedloader (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class Speedloader : FVRPhysicalObject
	{
		public List<SpeedloaderChamber> Chambers;
		public Speedloader.SpeedLoaderType_X SLType;
		public SpeedloaderProfile_X ProfileOverride;
		public bool CanManuallyEjectRounds;
		public bool IgnoreAlignmentCheck;
		public bool InjectsOnInsertion;
		public bool IsPretendingToBeAMagazine;
		public float forwardEjectionDisplacement;
		public enum SpeedLoaderType_X { None }
	}
}
