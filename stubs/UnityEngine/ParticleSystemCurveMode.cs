// Stand-in for UnityEngine.ParticleSystemCurveMode (the engine cannot be had here): how a MinMaxCurve gives its value.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum ParticleSystemCurveMode { Constant }
}
