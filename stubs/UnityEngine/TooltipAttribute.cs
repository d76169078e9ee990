// Stand-in for UnityEngine.TooltipAttribute (the engine cannot be had here): an inspector tooltip; no effect here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string tooltip) { }
	}
}
