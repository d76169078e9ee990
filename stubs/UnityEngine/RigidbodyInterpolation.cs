// Stand-in for UnityEngine.RigidbodyInterpolation (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum RigidbodyInterpolation { Interpolate }
}
