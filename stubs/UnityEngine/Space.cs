// Stand-in for UnityEngine.Space (the engine cannot be had here): the frame Transform.Rotate works in.
namespace UnityEngine
{
	public enum Space { World, Self }
}
