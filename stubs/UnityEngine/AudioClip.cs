// Stand-in for UnityEngine.AudioClip (the engine cannot be had here): a named sound asset; tests set name and length (seconds).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}
}
