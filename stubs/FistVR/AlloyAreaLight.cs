// Stand-in for FistVR.AlloyAreaLight (the host game cannot be had here): an area light of a rendering package, only its intensity.
using UnityEngine;

namespace FistVR
{
	public class AlloyAreaLight : MonoBehaviour
	{
		public float Intensity;
	}
}
