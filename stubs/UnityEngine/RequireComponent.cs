// Stand-in for UnityEngine.RequireComponent (the engine cannot be had here): names components the editor adds with this one; the stand-in adds none (tests add them).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent) { }
	}
}
