// Stand-in for FistVR.FlameThrower (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FlameThrower : FVRFireArm
	{
		public AudioEvent AudEvent_Extinguish;
		public AudioEvent AudEvent_Ignite;
		public AudioEvent AudEvent_PilotOn;
		public AudioSource AudSource_FireLoop;
		public FlameThrowerValve_X MF2Valve;
		public FlameThrowerValve_X Valve;
		public ParticleSystem FireParticles;
		public Transform PilotLight;
		public bool UsesMF2Valve;
		public bool UsesPilotLightSystem;
		public bool UsesValve;
		public float ParticleVolume;
	}
}
