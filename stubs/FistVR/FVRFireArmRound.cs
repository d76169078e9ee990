// Stand-in for FistVR.FVRFireArmRound (the host game cannot be had here): a cartridge of a type and class, spent or not; a loose one is visible and palmable, and the rounds palmed with it are kept as ProxyRounds.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class FVRFireArmRound : FVRPhysicalObject
	{
		public FireArmRoundClass RoundClass;
		public FireArmRoundType RoundType;
		public List<ProxyRound> ProxyRounds = new List<ProxyRound>();
		public Renderer FiredRenderer;
		public bool IsSpent;
		public bool isPalmable = true;
		public bool m_isVisible = true;
		public int MaxPalmedAmount;
		// One more round palmed with this one (shown by UpdateProxyDisplay).
		public void AddProxy(FireArmRoundClass a0, FVRObject a1) { ProxyRounds.Add(new ProxyRound { Class = a0, ObjectWrapper = a1 }); }
		public void UpdateProxyDisplay() { StandIn.Host.Print("Round: " + name + " palms " + (ProxyRounds.Count + 1) + " rounds"); }

		public class ProxyRound
		{
			public FireArmRoundClass Class;
			public FVRObject ObjectWrapper;
		}
	}
}
