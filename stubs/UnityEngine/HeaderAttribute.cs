// Stand-in for UnityEngine.HeaderAttribute (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class HeaderAttribute : System.Attribute
	{
		public HeaderAttribute(string a0) { }
		public HeaderAttribute() { }
	}
}
