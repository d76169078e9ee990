// Stand-in for UnityEngine.Material (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Material : Object
	{
		public Color color { get; set; }
		public Shader shader { get; set; }
		public bool HasProperty(string a0) { return default(bool); }
		public void DisableKeyword(string a0) { }
		public void EnableKeyword(string a0) { }
		public void SetColor(int a0, Color a1) { }
		public void SetColor(string a0, Color a1) { }
		public void SetFloat(string a0, float a1) { }
		public void SetTextureOffset(string a0, Vector2 a1) { }
	}
}
