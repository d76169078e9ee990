// Stand-in for FistVR.ObjectTemperature (the host game cannot be had here): the renderers that would show an object's heat; only the list is kept.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class ObjectTemperature : MonoBehaviour
	{
		public List<Renderer> renderers = new List<Renderer>();
	}
}
