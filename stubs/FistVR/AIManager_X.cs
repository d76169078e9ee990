// Stand-in for FistVR.AIManager_X (the host game cannot be had here): the AI manager, keeping the point lights that AI perception would see.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class AIManager_X : MonoBehaviour
	{
		public List<Light> PointLights = new List<Light>();
		public void DeregisterPointLight(Light l) { PointLights.Remove(l); }
		public void RegisterPointLight(Light l) { if (!PointLights.Contains(l)) PointLights.Add(l); }
	}
}
