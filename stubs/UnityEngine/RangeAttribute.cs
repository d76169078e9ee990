// Stand-in for UnityEngine.RangeAttribute (the engine cannot be had here): an inspector slider range; no effect here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max) { }
	}
}
