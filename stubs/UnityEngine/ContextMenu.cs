// Stand-in for UnityEngine.ContextMenu (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class ContextMenu : System.Attribute
	{
		public ContextMenu(string a0) { }
		public ContextMenu() { }
	}
}
