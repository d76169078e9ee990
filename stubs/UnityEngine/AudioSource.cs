// Stand-in for UnityEngine.AudioSource (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool isPlaying { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; }
		public float maxDistance { get; set; }
		public float minDistance { get; set; }
		public float pitch { get; set; }
		public float spatialBlend { get; set; }
		public float time { get; set; }
		public float volume { get; set; }
		public static void PlayClipAtPoint(AudioClip a0, Vector3 a1, float a2) { }
		public void Play() { }
		public void PlayOneShot(AudioClip a0) { }
		public void PlayOneShot(AudioClip a0, float a1) { }
		public void Stop() { }
	}
}
