// Stand-in for UnityEngine.SerializeField (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class SerializeField : System.Attribute
	{
		public SerializeField() { }
	}
}
