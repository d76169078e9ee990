// Stand-in for UnityEngine.Sprite (the engine cannot be had here): a named image asset.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
	}
}
