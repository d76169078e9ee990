// Stand-in for FistVR.RevolverCylinder (the host game cannot be had here): the revolver's cylinder; it can be reached
// (is interactable) while the revolver's arm is swung out, and a speedloader put to it fills the empty chambers.

namespace FistVR
{
	public class RevolverCylinder : FVRInteractiveObject
	{
		public Revolver Revolver;
		public bool HasSpeedLoadedIn;
		public float CartridgeLength;
		public string SpeedLoaderID;

		public override bool IsInteractable() { return Revolver != null && Revolver.IsCylinderArmOpen; }

		public void LoadFromSpeedLoader(Speedloader s)
		{
			FVRFireArmChamber[] chambers = Revolver.Chambers;
			for (int i = 0; i < chambers.Length && i < s.Chambers.Count; i++)
			{
				SpeedloaderChamber from = s.Chambers[i];
				if (from.IsLoaded && !chambers[i].IsFull)
				{
					chambers[i].Autochamber(from.LoadedClass);
					chambers[i].IsSpent = from.IsSpent;
					chambers[i].UpdateProxyDisplay();
					from.Unload();
				}
			}
			HasSpeedLoadedIn = true;
		}
	}
}
