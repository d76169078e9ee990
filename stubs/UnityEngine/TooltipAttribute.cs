// Stand-in for UnityEngine.TooltipAttribute (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class TooltipAttribute : System.Attribute
	{
		public TooltipAttribute(string a0) { }
		public TooltipAttribute() { }
	}
}
