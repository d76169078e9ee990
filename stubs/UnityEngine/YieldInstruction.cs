// Stand-in for UnityEngine.YieldInstruction (the engine cannot be had here): base of the coroutine yields.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
