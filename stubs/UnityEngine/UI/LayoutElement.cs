// Stand-in for UnityEngine.UI.LayoutElement (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
	public class LayoutElement : MonoBehaviour
	{
		public bool ignoreLayout { get; set; }
	}
}
