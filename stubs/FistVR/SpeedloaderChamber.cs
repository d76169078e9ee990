// Stand-in for FistVR.SpeedloaderChamber (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class SpeedloaderChamber : MonoBehaviour
	{
		public FireArmRoundClass LoadedClass;
		public FireArmRoundType Type;
		public GameObject ShowOnSpent;
		public GameObject ShowOnUnspent;
		public bool IsLoaded;
		public bool IsSpent;
		public void Load(FireArmRoundClass a0, bool a1) { }
		public void Unload() { }
		public void UpdateViz() { }
	}
}
