// Stand-in for FistVR.FlameThrowerValve_X (the host game cannot be had here): a flamethrower valve part holding its opening (ValvePos, or Lerp on the MF2 valve) from 0 to 1.

namespace FistVR
{
	public class FlameThrowerValve_X : FVRInteractiveObject
	{
		public float Lerp;
		public float ValvePos;
	}
}
