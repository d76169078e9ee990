// Stand-in for UnityEngine.UI.Text (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
	public class Text : UI.Graphic
	{
		public string text { get; set; }
	}
}
