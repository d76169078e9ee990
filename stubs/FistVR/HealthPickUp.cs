// Stand-in for FistVR.HealthPickUp (the host game cannot be had here): a health pickup lying in the world; only found by type.
using UnityEngine;

namespace FistVR
{
	public class HealthPickUp : MonoBehaviour
	{
	}
}
