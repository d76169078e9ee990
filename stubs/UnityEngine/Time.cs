// Stand-in for UnityEngine.Time (the engine cannot be had here): the clock StandIn.Host advances, 0.02 s per frame and per fixed step.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get { return StandIn.Host.DeltaTime; } }
		public static float fixedDeltaTime { get { return StandIn.Host.DeltaTime; } }
		public static float time { get; internal set; }
		public static float timeSinceLevelLoad { get { return time; } }
		public static int frameCount { get; internal set; }
	}
}
