// Stand-in for UnityEngine.WaitForFixedUpdate (the engine cannot be had here): a coroutine yield that resumes after the physics of the next fixed step.
namespace UnityEngine
{
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}
}
