// Stand-in for UnityEngine.LineRenderer (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		public bool useWorldSpace { get; set; }
		public int positionCount { get; set; }
		public void SetPosition(int a0, Vector3 a1) { }
		public void SetPositions(Vector3[] a0) { }
	}
}
