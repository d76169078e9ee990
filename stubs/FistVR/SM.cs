// Stand-in for FistVR.SM (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class SM : ManagerSingleton<SM>
	{
		public AudioEvent AudioEvent_AttachmentClick_Minor;
		public static FVRSoundEnvironment GetSoundEnvironment(Vector3 a0) { return default(FVRSoundEnvironment); }
		public static float GetSoundTravelDistanceMultByEnvironment(FVRSoundEnvironment a0) { return default(float); }
		public static void PlayCoreSound(FVRPooledAudioType a0, AudioEvent a1, Vector3 a2) { }
		public static void PlayCoreSoundDelayed(FVRPooledAudioType a0, AudioEvent a1, Vector3 a2, float a3) { }
		public static void PlayCoreSoundDelayedOverrides(FVRPooledAudioType a0, AudioEvent a1, Vector3 a2, Vector2 a3, Vector2 a4, float a5) { }
		public static void PlayCoreSoundOverrides(FVRPooledAudioType a0, AudioEvent a1, Vector3 a2, Vector2 a3, Vector2 a4) { }
		public static void PlayGenericSound(AudioEvent a0, Vector3 a1) { }
		public static void PlayHandlingGrabSound(HandlingSound_X a0, Vector3 a1, bool a2) { }
		public static void PlayImpactSound(ImpactType a0, MatSoundType a1, AudioImpactIntensity a2, Vector3 a3, FVRPooledAudioType a4, float a5) { }
	}
}
