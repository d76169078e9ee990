// Stand-in for UnityEngine.ParticleSystemCurveMode (the engine cannot be had here): how a MinMaxCurve gives its value.

namespace UnityEngine
{
	public enum ParticleSystemCurveMode { Constant }
}
