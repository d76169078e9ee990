// Stand-in for UnityEngine.LayerMask (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public struct LayerMask
	{
		public int value { get { return default(int); } set { } }
		public static int NameToLayer(string a0) { return default(int); }
		public static implicit operator LayerMask(int a) { return default(LayerMask); }
		public static implicit operator int(LayerMask a) { return default(int); }
	}
}
