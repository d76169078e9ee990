// Stand-in for UnityEngine.WaitForSeconds (the engine cannot be had here): a coroutine yield that waits seconds of scaled time.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
}
