// Stand-in for FistVR.ManagerSingleton (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class ManagerSingleton<T> : MonoBehaviour
	{
		public static T Instance { get; set; }
	}
}
