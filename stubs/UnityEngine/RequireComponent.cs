// Stand-in for UnityEngine.RequireComponent (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class RequireComponent : System.Attribute
	{
		public RequireComponent(Type a0) { }
		public RequireComponent() { }
	}
}
