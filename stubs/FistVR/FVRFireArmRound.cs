// Stand-in for FistVR.FVRFireArmRound (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRFireArmRound : FVRPhysicalObject
	{
		public FireArmRoundClass RoundClass;
		public FireArmRoundType RoundType;
		public List<object> ProxyRounds;
		public Renderer FiredRenderer;
		public bool IsSpent;
		public bool isPalmable;
		public bool m_isVisible;
		public int MaxPalmedAmount;
		public void AddProxy(FireArmRoundClass a0, FVRObject a1) { }
		public void UpdateProxyDisplay() { }
	}
}
