// Stand-in for FistVR.M203_Fore (the host game cannot be had here): the sliding tube grip of an underbarrel launcher:
// its travel points and where it is (CurPos, LastPos); subclasses do the sliding.
using UnityEngine;

namespace FistVR
{
	public class M203_Fore : FVRAlternateGrip
	{
		public M203_Fore.ForePos CurPos;
		public M203_Fore.ForePos LastPos;
		public Transform Point_Forward;
		public Transform Point_Rearward;
		public enum ForePos { Forward, Mid, Rear }
	}
}
