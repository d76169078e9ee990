// Stand-in for UnityEngine.Light (the engine cannot be had here): a plain holder of the light's values.
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
	}
}
