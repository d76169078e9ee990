// Stand-in for UnityEngine.MeshRenderer (the engine cannot be had here): a Renderer.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
