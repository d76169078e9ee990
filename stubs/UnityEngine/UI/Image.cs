// Stand-in for UnityEngine.UI.Image (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
	public class Image : UI.Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; }
	}
}
