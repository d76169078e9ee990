// Stand-in for FistVR.PotatoGun (the host game cannot be had here): a firearm whose chamber takes in gas.
namespace FistVR
{
	public class PotatoGun : FVRFireArm
	{
		public float Gas;
		public void InsertGas(float amount) { Gas += amount; }
	}
}
