// Stand-in for UnityEngine.HideInInspector (the engine cannot be had here): hides a field in the inspector; it stays serialized.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class HideInInspector : Attribute
	{
	}
}
