// Stand-in for FistVR.SpeedloaderChamber (the host game cannot be had here): one round slot of a speedloader; it holds a
// round class and a spent flag and shows ShowOnUnspent/ShowOnSpent for a loaded fresh or spent round.
using UnityEngine;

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

		public void Load(FireArmRoundClass rclass, bool playSound)
		{
			IsLoaded = true;
			IsSpent = false;
			LoadedClass = rclass;
			UpdateViz();
		}

		public void Unload()
		{
			IsLoaded = false;
			IsSpent = false;
			UpdateViz();
		}

		public void UpdateViz()
		{
			if (ShowOnSpent != null)
				ShowOnSpent.SetActive(IsLoaded && IsSpent);
			if (ShowOnUnspent != null)
				ShowOnUnspent.SetActive(IsLoaded && !IsSpent);
		}
	}
}
