// Stand-in for UnityEngine.SerializeField (the engine cannot be had here): a private field Object.Instantiate copies like a public one.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class SerializeField : Attribute
	{
	}
}
