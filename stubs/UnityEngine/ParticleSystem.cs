// Stand-in for UnityEngine.ParticleSystem (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public ParticleSystem.EmissionModule emission { get; set; }
		public bool isPlaying { get; set; }
		public void Clear() { }
		public void Clear(bool a0) { }
		public void Emit(int a0) { }
		public void Play() { }
		public void Play(bool a0) { }
		public void Stop() { }
		public void Stop(bool a0, ParticleSystemStopBehavior a1) { }
		public struct EmissionModule
		{
			public ParticleSystem.MinMaxCurve rateOverTime { get { return default(ParticleSystem.MinMaxCurve); } set { } }
			public bool enabled { get { return default(bool); } set { } }
		}
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode { get { return default(ParticleSystemCurveMode); } set { } }
			public float constantMax { get { return default(float); } set { } }
			public float constantMin { get { return default(float); } set { } }
		}
	}
}
