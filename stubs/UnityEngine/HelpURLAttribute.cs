// Stand-in for UnityEngine.HelpURLAttribute (the engine cannot be had here): an inspector help link; no effect here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class HelpURLAttribute : Attribute
	{
		public HelpURLAttribute(string url) { }
	}
}
