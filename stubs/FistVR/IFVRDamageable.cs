// Stand-in for FistVR.IFVRDamageable (the host game cannot be had here): what can take a Damage.

namespace FistVR
{
	public interface IFVRDamageable
	{
		void Damage(Damage a0);
	}
}
