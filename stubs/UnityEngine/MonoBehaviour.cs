// Stand-in for UnityEngine.MonoBehaviour (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator a0) { return default(Coroutine); }
		public void StopCoroutine(Coroutine a0) { }
	}
}
