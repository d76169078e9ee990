// Stand-in for UnityEngine.QueryTriggerInteraction (the engine cannot be had here): whether physics queries report trigger colliders (UseGlobal reports them, as the engine's default does).
namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
}
