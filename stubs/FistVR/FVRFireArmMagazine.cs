// Stand-in for FistVR.FVRFireArmMagazine (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRFireArmMagazine : FVRPhysicalObject
	{
		public FireArmRoundType RoundType;
		public GameObject[] DisplayBullets;
		public Transform RoundEjectionPos;
		public bool DoesFollowerStopBolt;
		public bool IsBeltBox;
		public float FuelAmountLeft;
		public int m_numRounds;
		public GameObject RemoveRound(bool a0) { return default(GameObject); }
		public bool HasARound() { return default(bool); }
	}
}
