// Stand-in for the host game's hand buzzer (the host game cannot be had here; callers never name the type): the haptic profiles a hand plays with Buzz.
namespace FistVR
{
	public class HandBuzzer_X
	{
		public BuzzProfile_X Buzz_BeginInteraction = new BuzzProfile_X();
		public BuzzProfile_X Buzz_GunShot = new BuzzProfile_X();
		public BuzzProfile_X Buzz_OnHoverInteractive = new BuzzProfile_X();
		public BuzzProfile_X Buzz_OnHoverInventorySlot = new BuzzProfile_X();
	}
}
