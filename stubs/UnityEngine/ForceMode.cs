// Stand-in for UnityEngine.ForceMode (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum ForceMode { Acceleration, Impulse, VelocityChange }
}
