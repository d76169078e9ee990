// Stand-in for FistVR.FirearmAudioEventType (the host game cannot be had here): the gun sound events callers name, and
// the two they cast from numbers, 12 (a latch rattle) and 29 (a shell thrown out), under placeholder names.
namespace FistVR
{
	public enum FirearmAudioEventType { BoltRelease, BoltSlideBack, BoltSlideBackHeld, BoltSlideForward, BoltSlideForwardHeld, BreachClose, BreachOpen, CatchOnSmack, ChamberManual, FireSelector, HammerHit, HandleBack, LatchRattle_X, HandleForward, HandleGrab, MagazineIn, MagazineOut, Prefire, TriggerReset, ShellEject_X = 29 }
}
