// Stand-in for UnityEngine.MaterialPropertyBlock (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class MaterialPropertyBlock
	{
		public void SetColor(string a0, Color a1) { }
		public void SetFloat(string a0, float a1) { }
		public MaterialPropertyBlock() { }
	}
}
