// Stand-in for UnityEngine.HeaderAttribute (the engine cannot be had here): an inspector heading; no effect here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}
}
