// Stand-in for UnityEngine.SkinnedMeshRenderer (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public void SetBlendShapeWeight(int a0, float a1) { }
	}
}
