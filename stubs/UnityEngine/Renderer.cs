// Stand-in for UnityEngine.Renderer (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public Material material { get; set; }
		public Material sharedMaterial { get; set; }
		public Material[] materials { get; set; }
		public Material[] sharedMaterials { get; set; }
		public bool enabled { get; set; }
		public void GetPropertyBlock(MaterialPropertyBlock a0) { }
		public void SetPropertyBlock(MaterialPropertyBlock a0) { }
	}
}
