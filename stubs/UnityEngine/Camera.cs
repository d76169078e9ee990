// Stand-in for UnityEngine.Camera (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public static Camera main { get; set; }
	}
}
