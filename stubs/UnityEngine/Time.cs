// Stand-in for UnityEngine.Time (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; set; }
		public static float fixedDeltaTime { get; set; }
		public static float time { get; set; }
		public static float timeSinceLevelLoad { get; set; }
		public static int frameCount { get; set; }
	}
}
