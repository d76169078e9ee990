// Stand-in for FistVR.FVRSoundEnvironment (the host game cannot be had here): sound environments; src names none and casts 11.
namespace FistVR
{
	public enum FVRSoundEnvironment { None, Environment11 = 11 }
}
