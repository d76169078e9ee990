// Stand-in for UnityEngine.ContextMenu (the engine cannot be had here): an editor menu entry on a method; no effect here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class ContextMenu : Attribute
	{
		public ContextMenu(string itemName) { }
	}
}
