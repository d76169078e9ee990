// Stand-in for UnityEngine.UI.LayoutRebuilder (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform a0) { }
	}
}
