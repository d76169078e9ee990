// Stand-in for UnityEngine.ParticleSystemRenderer (the engine cannot be had here): a Renderer.
namespace UnityEngine
{
	public class ParticleSystemRenderer : Renderer
	{
	}
}
