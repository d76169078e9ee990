// Stand-in for FistVR.PIPScope (the host game cannot be had here): a picture-in-picture scope's image settings (thermal, night vision, its brightness and gain); UpdateParameters hands them to the image, which nothing here shows.
using UnityEngine;

namespace FistVR
{
	public class PIPScope : MonoBehaviour
	{
		public NVDef_X nvDef = new NVDef_X();
		public bool enableNightvision;
		public bool enableThermal;
		public float nightVisionManualGainFactor;
		public void UpdateParameters() { }
	}
}
