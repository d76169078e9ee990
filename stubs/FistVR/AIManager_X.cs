// Stand-in for FistVR.AIManager_X (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class AIManager_X : MonoBehaviour
	{
		public void DeregisterPointLight(Light a0) { }
		public void RegisterPointLight(Light a0) { }
	}
}
