// Stand-in for FistVR.MatDef (the host game cannot be had here): a physical material definition, an asset known by its name.
using UnityEngine;

namespace FistVR
{
	public class MatDef : ScriptableObject
	{
	}
}
