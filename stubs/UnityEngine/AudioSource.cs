// Stand-in for UnityEngine.AudioSource (the engine cannot be had here): playback state (playing after Play until Stop,
// or until the clip's length has passed when not looping; a disabled or inactive source does not play) and host lines
// "Sound: <object> plays|stops <clip>".
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		[System.NonSerialized] bool m_Playing;
		[System.NonSerialized] float m_StartedAt;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float maxDistance { get; set; } = 500f;
		public float minDistance { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public float time { get; set; }
		public float volume { get; set; } = 1f;

		public bool isPlaying
		{
			get
			{
				if (m_Playing && (!Live || !loop && clip != null && clip.length > 0f
					&& Time.time - m_StartedAt >= clip.length / System.Math.Max(System.Math.Abs(pitch), 0.01f)))
					m_Playing = false;
				return m_Playing && clip != null;
			}
		}

		bool Live { get { return enabled && gameObject.activeInHierarchy; } }

		public void Play()
		{
			if (clip == null || !Playable())
				return;
			m_Playing = true;
			m_StartedAt = Time.time;
			Say("plays", clip);
		}

		public void Stop()
		{
			if (isPlaying)
				Say("stops", clip);
			m_Playing = false;
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null && Playable())
				Say("plays", clip);
		}

		bool Playable()
		{
			if (!Live)
				Debug.LogWarning("Can not play a disabled audio source");
			return Live;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip != null)
				StandIn.Host.Print("Sound: plays " + clip.name + " at " + position + (volume != 1f ? " (volume " + volume.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + ")" : ""));
		}

		void Say(string verb, AudioClip c)
		{
			StandIn.Host.Print("Sound: " + name + " " + verb + " " + c.name + (mute ? " (muted)" : ""));
		}
	}
}
