// Stand-in for FistVR.AudioEvent (the host game cannot be had here): a sound description; only its volume and pitch ranges are read.
using UnityEngine;

namespace FistVR
{
	[System.Serializable]
	public class AudioEvent
	{
		public Vector2 PitchRange = new Vector2(1f, 1f);
		public Vector2 VolumeRange = new Vector2(1f, 1f);
	}
}
