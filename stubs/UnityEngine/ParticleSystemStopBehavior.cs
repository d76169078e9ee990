// Stand-in for UnityEngine.ParticleSystemStopBehavior (the engine cannot be had here): how ParticleSystem.Stop ends the effect.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
}
