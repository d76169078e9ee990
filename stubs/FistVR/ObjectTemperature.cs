// Stand-in for FistVR.ObjectTemperature (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class ObjectTemperature : MonoBehaviour
	{
		public List<Renderer> renderers;
	}
}
