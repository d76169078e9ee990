// Stand-in for FistVR.FVRIgnitable (the host game cannot be had here): marks what FXM.Ignite can set on fire; IsOnFire once it has.
using UnityEngine;

namespace FistVR
{
	public class FVRIgnitable : MonoBehaviour
	{
		public bool IsOnFire;
	}
}
