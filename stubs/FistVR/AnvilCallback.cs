// Stand-in for FistVR.AnvilCallback (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class AnvilCallback<T>
	{
		public T Result;
		public bool IsCompleted;
		public void CompleteNow() { }
	}
}
