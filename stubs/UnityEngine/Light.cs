// Stand-in for UnityEngine.Light (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Color color { get; set; }
		public float intensity { get; set; }
	}
}
