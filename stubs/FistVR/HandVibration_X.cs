// Stand-in for the host game's hand vibration (the host game cannot be had here; callers never name the type): Execute prints a haptics line for its hand.
namespace FistVR
{
	public class HandVibration_X
	{
		internal string Side = "left";
		public void Execute(float a0, float a1, float a2, float a3, HandSource_X a4) { StandIn.Host.Print("Haptics: " + Side + " hand vibration"); }
	}
}
