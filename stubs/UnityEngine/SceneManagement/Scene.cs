// Stand-in for UnityEngine.SceneManagement.Scene (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int rootCount { get { return default(int); } set { } }
	}
}
