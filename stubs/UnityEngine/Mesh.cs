// Stand-in for UnityEngine.Mesh (the engine cannot be had here): a named mesh asset, no geometry.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
	}
}
