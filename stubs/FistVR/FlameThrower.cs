// Stand-in for FistVR.FlameThrower (the host game cannot be had here): held with the trigger pulled past 0.1 and fuel in its
// tank (Magazine.FuelAmountLeft), it sprays each frame: fire particles at ParticleVolume times the valve, the fire loop
// playing at the valve's volume, fuel drawn at 10 a second times the valve; otherwise both are off.
using UnityEngine;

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

		private const float FuelPerSecond = 10f;
		private float m_triggerFloat;

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			m_triggerFloat = hand.Input.TriggerFloat;
		}

		public override void EndInteraction(FVRViveHand hand)
		{
			base.EndInteraction(hand);
			m_triggerFloat = 0f;
		}

		public override void Awake()
		{
			base.Awake();
			Spray(false, 0f);
		}

		public override void FVRUpdate()
		{
			base.FVRUpdate();
			float valve = 1f;
			if (UsesValve && Valve != null) valve = Mathf.Clamp01(Valve.ValvePos);
			else if (UsesMF2Valve && MF2Valve != null) valve = Mathf.Clamp01(MF2Valve.Lerp);
			bool firing = IsHeld && m_triggerFloat > 0.1f && Magazine != null && Magazine.FuelAmountLeft > 0f;
			if (firing) Magazine.FuelAmountLeft = Mathf.Max(0f, Magazine.FuelAmountLeft - FuelPerSecond * valve * Time.deltaTime);
			Spray(firing, valve);
		}

		private void Spray(bool firing, float valve)
		{
			if (FireParticles != null)
			{
				ParticleSystem.EmissionModule emission = FireParticles.emission;
				ParticleSystem.MinMaxCurve rate = emission.rateOverTime;
				rate.constantMax = rate.constantMin = firing ? ParticleVolume * valve : 0f;
				emission.rateOverTime = rate;
			}
			if (AudSource_FireLoop == null) return;
			AudSource_FireLoop.volume = valve;
			if (firing && !AudSource_FireLoop.isPlaying) AudSource_FireLoop.Play();
			else if (!firing && AudSource_FireLoop.isPlaying) AudSource_FireLoop.Stop();
		}
	}
}
