// Stand-in for UnityEngine.ParticleSystem (the engine cannot be had here): playing state, the emission module (a view on
// the system, as in Unity) and host lines "Effect: <object> plays" / "Effect: <object> emits N".
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[NonSerialized] bool m_Playing;
		bool m_EmissionEnabled = true;
		MinMaxCurve m_RateOverTime = new MinMaxCurve { constantMin = 10f, constantMax = 10f };

		public EmissionModule emission { get { return new EmissionModule(this); } }
		public bool isPlaying { get { return m_Playing; } }

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
			{
				if (!ps.m_Playing)
					StandIn.Host.Print("Effect: " + ps.name + " plays");
				ps.m_Playing = true;
			}
		}

		public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

		/// <summary>
		/// stopBehavior is ignored here; in Unity, StopEmittingAndClear also removes the live
		/// particles.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (ParticleSystem ps in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
				ps.m_Playing = false;
		}

		/// <summary>
		/// Both Clear overloads do nothing here; Unity removes all live particles.
		/// </summary>
		public void Clear() { }
		public void Clear(bool withChildren) { }

		public void Emit(int count)
		{
			StandIn.Host.Print("Effect: " + name + " emits " + count);
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system) { m_System = system; }

			public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
		}

		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode { get; set; }
			public float constantMax { get; set; }
			public float constantMin { get; set; }
		}
	}
}
