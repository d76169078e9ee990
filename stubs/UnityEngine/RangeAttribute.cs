// Stand-in for UnityEngine.RangeAttribute (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class RangeAttribute : System.Attribute
	{
		public RangeAttribute(float a0, float a1) { }
		public RangeAttribute() { }
	}
}
