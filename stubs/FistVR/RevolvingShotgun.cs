// Stand-in for FistVR.RevolvingShotgun (the host game cannot be had here): a gun with a removable cylinder. CurChamber
// wraps round NumChambers; EjectCylinder (when no EjectDelay runs) takes the cylinder out as a new Speedloader carrying
// the rounds; LoadCylinder fits a speedloader's rounds as the cylinder; EjectDelay counts down.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class RevolvingShotgun : FVRFireArm
	{
		public FVRFireArmChamber[] Chambers;
		public List<Transform> Muzzles;
		public RevolvingShotgun.FireSelectorMode[] FireSelector_Modes;
		public Speedloader.SpeedLoaderType_X SLType;
		public Transform ProxyCylinder;
		public Transform Trigger;
		public bool CylinderLoaded = true;
		public bool DoesCylinderRotate;
		public bool DoesFiringRecock;
		public bool IsCylinderRotClockwise = true;
		public bool UsesMultipleMuzzles;
		public bool m_isHammerLocked;
		public bool m_shouldRecock;
		public float EjectDelay;
		public float Trigger_ForwardValue;
		public float Trigger_RearwardValue;
		public int NumChambers;
		public int m_fireSelectorMode;
		private int m_curChamber;

		public int CurChamber
		{
			get { return m_curChamber; }
			set { m_curChamber = NumChambers > 0 ? (value % NumChambers + NumChambers) % NumChambers : value; }
		}

		public override void FVRUpdate()
		{
			base.FVRUpdate();
			if (EjectDelay > 0f)
				EjectDelay = Mathf.Max(0f, EjectDelay - Time.deltaTime);
		}

		public Quaternion GetLocalRotationFromCylinder(int chamber)
		{
			return Quaternion.Euler(0f, 0f, Mathf.Repeat(chamber * -360f / NumChambers, 360f));
		}

		public Speedloader EjectCylinder()
		{
			if (!CylinderLoaded || EjectDelay > 0f)
				return null;
			Transform at = ProxyCylinder != null ? ProxyCylinder : transform;
			GameObject go = new GameObject("Cylinder");
			go.transform.position = at.position;
			go.transform.rotation = at.rotation;
			go.AddComponent<Rigidbody>();
			go.AddComponent<BoxCollider>().size = new Vector3(0.04f, 0.04f, 0.05f);
			Speedloader loader = go.AddComponent<Speedloader>();
			loader.SLType = SLType;
			for (int i = 0; i < Chambers.Length; i++)
			{
				SpeedloaderChamber slot = new GameObject("Chamber").AddComponent<SpeedloaderChamber>();
				slot.transform.SetParent(go.transform, false);
				slot.Type = RoundType;
				if (Chambers[i].IsFull && Chambers[i].GetRound() != null)
				{
					slot.Load(Chambers[i].GetRound().RoundClass, false);
					slot.IsSpent = Chambers[i].IsSpent;
					slot.UpdateViz();
				}
				Chambers[i].Unload();
				loader.Chambers.Add(slot);
			}
			CylinderLoaded = false;
			if (ProxyCylinder != null)
				ProxyCylinder.gameObject.SetActive(false);
			PlayAudioEvent(FirearmAudioEventType.MagazineOut, 1f);
			return loader;
		}

		public void LoadCylinder(Speedloader s)
		{
			if (CylinderLoaded || s == null)
				return;
			for (int i = 0; i < Chambers.Length; i++)
			{
				if (i < s.Chambers.Count && s.Chambers[i].IsLoaded)
				{
					Chambers[i].Autochamber(s.Chambers[i].LoadedClass);
					Chambers[i].IsSpent = s.Chambers[i].IsSpent;
					Chambers[i].UpdateProxyDisplay();
				}
				else
					Chambers[i].Unload();
			}
			CylinderLoaded = true;
			CurChamber = 0;
			if (ProxyCylinder != null)
				ProxyCylinder.gameObject.SetActive(true);
			PlayAudioEvent(FirearmAudioEventType.MagazineIn, 1f);
		}

		public class FireSelectorMode
		{
			public RevolvingShotgun.FireSelectorModeType ModeType;
			public float SelectorPosition;
		}
		public enum FireSelectorModeType { Safe }
	}
}
