// Stand-in for FistVR.SM (the host game cannot be had here): the sound manager; each Play call prints "Sound: <kind> at <position>", and every place sounds the same (environment 0, travel multiplier 1).
using UnityEngine;

namespace FistVR
{
	public class SM : ManagerSingleton<SM>
	{
		public AudioEvent AudioEvent_AttachmentClick_Minor = new AudioEvent();
		public static FVRSoundEnvironment GetSoundEnvironment(Vector3 pos) { return FVRSoundEnvironment.None; }
		public static float GetSoundTravelDistanceMultByEnvironment(FVRSoundEnvironment env) { return 1f; }
		/// <summary>
		/// The AudioEvent argument is ignored here. Each call only prints the pool type and
		/// position through the host, and no sound plays, whereas the game's sound manager plays
		/// the event's clips at that position.
		/// </summary>
		public static void PlayCoreSound(FVRPooledAudioType type, AudioEvent ev, Vector3 pos) { Play(type.ToString(), pos, ""); }
		public static void PlayCoreSoundDelayed(FVRPooledAudioType type, AudioEvent ev, Vector3 pos, float delay) { Play(type.ToString(), pos, " after " + delay + " s"); }
		public static void PlayCoreSoundDelayedOverrides(FVRPooledAudioType type, AudioEvent ev, Vector3 pos, Vector2 volume, Vector2 pitch, float delay) { Play(type.ToString(), pos, Overrides(volume, pitch) + " after " + delay + " s"); }
		public static void PlayCoreSoundOverrides(FVRPooledAudioType type, AudioEvent ev, Vector3 pos, Vector2 volume, Vector2 pitch) { Play(type.ToString(), pos, Overrides(volume, pitch)); }
		public static void PlayGenericSound(AudioEvent ev, Vector3 pos) { Play("Generic", pos, ""); }
		public static void PlayHandlingGrabSound(HandlingSound_X sound, Vector3 pos, bool isHard) { Play("handling grab", pos, ""); }
		public static void PlayImpactSound(ImpactType impact, MatSoundType mat, AudioImpactIntensity intensity, Vector3 pos, FVRPooledAudioType type, float range) { Play(type + " impact " + impact + " on " + mat + " (" + intensity + ")", pos, ""); }

		private static string Overrides(Vector2 volume, Vector2 pitch) { return " (volume " + volume + ", pitch " + pitch + ")"; }
		private static void Play(string kind, Vector3 pos, string rest) { StandIn.Host.Print("Sound: " + kind + " at " + pos + rest); }
	}
}
