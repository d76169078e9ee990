// Stand-in for UnityEngine.AudioClip (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
	}
}
