// Stand-in for UnityEngine.RectTransform (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Rect rect { get; set; }
		public Vector2 anchorMax { get; set; }
		public Vector2 anchorMin { get; set; }
		public Vector2 anchoredPosition { get; set; }
		public Vector2 pivot { get; set; }
		public Vector2 sizeDelta { get; set; }
	}
}
