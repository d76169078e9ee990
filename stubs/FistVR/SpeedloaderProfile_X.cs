// Stand-in for the host game's speedloader sound profile (the host game cannot be had here; its real name is unknown).
namespace FistVR
{
	public class SpeedloaderProfile_X
	{
		public AudioEvent MagazineEjectRound;
	}
}
