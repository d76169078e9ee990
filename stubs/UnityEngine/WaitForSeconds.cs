// Stand-in for UnityEngine.WaitForSeconds (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class WaitForSeconds : YieldInstruction
	{
		public WaitForSeconds(float a0) { }
		public WaitForSeconds() { }
	}
}
