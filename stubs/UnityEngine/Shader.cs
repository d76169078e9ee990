// Stand-in for UnityEngine.Shader (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static int PropertyToID(string a0) { return default(int); }
	}
}
