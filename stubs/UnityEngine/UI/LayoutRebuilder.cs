// Stand-in for UnityEngine.UI.LayoutRebuilder (the engine cannot be had here): there is no layout pass, so rebuilding does nothing.
using UnityEngine;

namespace UnityEngine.UI
{
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
