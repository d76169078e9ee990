// Stand-in for FistVR.FVRFireArmMagazine (the host game cannot be had here): holds up to m_capacity rounds
// (LoadedRounds, top last) and shows DisplayBullets[i] while i < m_numRounds. Held within 0.06 m of an empty gun's mag
// mount with its round type, it is offered to that gun (LoadMag); likewise to an underbarrel gun's MagazineMountPos.
using System.Collections.Generic;
using UnityEngine;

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
		public int m_capacity = 10;
		public int m_numRounds;
		public List<FireArmRoundClass> LoadedRounds = new List<FireArmRoundClass>();
		public FVRFireArm FireArm;
		private GameObject m_roundTemplate;

		public void AddRound(FireArmRoundClass roundClass)
		{
			if (m_numRounds >= m_capacity) return;
			LoadedRounds.Add(roundClass);
			m_numRounds = LoadedRounds.Count;
			UpdateBulletDisplay();
		}

		public bool HasARound()
		{
			return m_numRounds > 0;
		}

		// Takes the top round off; what comes back is a round asset (no scene object) that only carries its class and type.
		public GameObject RemoveRound(bool a0)
		{
			if (m_numRounds <= 0) return null;
			FireArmRoundClass rc = LoadedRounds[m_numRounds - 1];
			LoadedRounds.RemoveAt(m_numRounds - 1);
			m_numRounds = LoadedRounds.Count;
			UpdateBulletDisplay();
			if (m_roundTemplate == null)
			{
				m_roundTemplate = StandIn.Host.AsPrefab(new GameObject(name + " round"));
				m_roundTemplate.AddComponent<FVRFireArmRound>();
			}
			FVRFireArmRound r = m_roundTemplate.GetComponent<FVRFireArmRound>();
			r.RoundClass = rc;
			r.RoundType = RoundType;
			return m_roundTemplate;
		}

		public void Load(FVRFireArm fa)
		{
			FireArm = fa;
			Seat(fa.transform, fa.GetMagMountingTransform());
		}

		// Into an underbarrel gun's mag well (FireArm stays null).
		public void Load(AttachableFirearm fa) { Seat(fa.transform, fa.MagazineMountPos); }

		private void Seat(Transform gun, Transform mount)
		{
			if (m_hand != null) ForceBreakInteraction();
			StoreAndDestroyRigidbody();
			transform.SetParent(gun);
			transform.position = mount.position;
			transform.rotation = mount.rotation;
		}

		public void Release()
		{
			FireArm = null;
			transform.SetParent(null);
			RecoverRigidbody();
		}

		public override void FVRUpdate()
		{
			base.FVRUpdate();
			if (FireArm != null || m_hand == null) return;
			foreach (FVRFireArm fa in FindObjectsOfType<FVRFireArm>())
			{
				if (fa.UsesMagazines && fa.Magazine == null && fa.RoundType == RoundType
					&& Vector3.Distance(transform.position, fa.GetMagMountingTransform().position) < 0.06f)
				{
					fa.LoadMag(this);
					return;
				}
			}
			foreach (AttachableFirearm af in FindObjectsOfType<AttachableFirearm>())
				if (af.MagazineMountPos != null && af.Magazine == null && af.RoundType == RoundType
					&& Vector3.Distance(transform.position, af.MagazineMountPos.position) < 0.06f)
				{
					af.LoadMag(this);
					return;
				}
		}

		private void UpdateBulletDisplay()
		{
			if (DisplayBullets == null) return;
			for (int i = 0; i < DisplayBullets.Length; i++)
				if (DisplayBullets[i] != null) DisplayBullets[i].SetActive(i < m_numRounds);
		}
	}
}
