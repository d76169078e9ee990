// Stand-in for UnityEngine.HelpURLAttribute (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class HelpURLAttribute : System.Attribute
	{
		public HelpURLAttribute(string a0) { }
		public HelpURLAttribute() { }
	}
}
