// Stand-in for FistVR.FVRPooledAudioType (the host game cannot be had here): the sound pools; src also casts 11.
namespace FistVR
{
	public enum FVRPooledAudioType { Generic, GenericClose, GenericFarAway, GunShot, Impact, ImpactMedium, ImpactSoft, UIChirp, Pooled11 = 11 }
}
