// Stand-in for FistVR.FVRFireArmChamber (the host game cannot be had here): holds one round (an inactive round object of
// its RoundType); Fire spends it; the proxy round shows while full, ShowOnUnspent/ShowOnSpent by the round's state;
// EjectRound lets the round go as a loose object.
using UnityEngine;

namespace FistVR
{
	public class FVRFireArmChamber : FVRInteractiveObject
	{
		public FireArmRoundType RoundType;
		public GameObject ShowOnSpent;
		public GameObject ShowOnUnspent;
		public Transform ProxyRound;
		public bool IsAccessible;
		public bool IsFull;
		public bool IsSpent;
		private FVRFireArmRound m_round;

		public FVRFireArmRound GetRound() { return m_round; }

		public bool Fire()
		{
			if (!IsFull || IsSpent || m_round == null)
				return false;
			IsSpent = true;
			m_round.IsSpent = true;
			UpdateProxyDisplay();
			return true;
		}

		public void Autochamber(FireArmRoundClass rclass) { Hold(true, RoundType, rclass, false); }

		public void EjectRound(Vector3 pos, Vector3 vel, Vector3 angVel, Vector3 spawnPos, Quaternion rot, bool forceCaseless)
		{
			EjectRound(spawnPos, vel, angVel, forceCaseless);
		}

		public void EjectRound(Vector3 pos, Vector3 vel, Vector3 angVel, bool forceCaseless)
		{
			if (!IsFull || m_round == null)
				return;
			FVRFireArmRound round = m_round;
			m_round = null;
			round.transform.position = pos;
			round.transform.rotation = transform.rotation;
			Rigidbody rb = round.GetComponent<Rigidbody>();
			if (rb == null)
				rb = round.gameObject.AddComponent<Rigidbody>();
			round.gameObject.SetActive(true);
			rb.velocity = vel;
			rb.angularVelocity = angVel;
			Unload();
		}

		public void SetRound(FVRFireArmRound round, bool animate)
		{
			if (round == null)
				Unload();
			else
				Hold(true, round.RoundType, round.RoundClass, round.IsSpent);
		}

		// The chamber keeps its own inactive copy of the round it holds (the one put in is the caller's to keep or destroy).
		private void Hold(bool full, FireArmRoundType type, FireArmRoundClass rclass, bool spent)
		{
			if (m_round != null)
				Destroy(m_round.gameObject);
			m_round = null;
			if (full)
			{
				GameObject go = new GameObject("Round");
				go.SetActive(false);
				m_round = go.AddComponent<FVRFireArmRound>();
				m_round.RoundType = type;
				m_round.RoundClass = rclass;
				m_round.IsSpent = spent;
			}
			IsFull = full;
			IsSpent = spent;
			UpdateProxyDisplay();
		}

		public void Unload() { Hold(false, RoundType, default(FireArmRoundClass), false); }

		// A bolt riding home pushes the magazine's top round in (when empty).
		public void FeedFrom(FVRFireArmMagazine mag)
		{
			if (!IsFull && mag != null && mag.HasARound())
				SetRound(mag.RemoveRound(false).GetComponent<FVRFireArmRound>(), false);
		}

		public void UpdateProxyDisplay()
		{
			if (ProxyRound != null)
				ProxyRound.gameObject.SetActive(IsFull);
			if (ShowOnSpent != null)
				ShowOnSpent.SetActive(IsFull && IsSpent);
			if (ShowOnUnspent != null)
				ShowOnUnspent.SetActive(IsFull && !IsSpent);
		}
	}
}
