// Stand-in for FistVR.FVRViveHand (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRViveHand : MonoBehaviour
	{
		public FVRInteractiveObject CurrentInteractable;
		public FVRQuickBeltSlot CurrentHoveredQuickbeltSlotDirty;
		public FVRViveHand OtherHand;
		public GameObject Display_Controller;
		public GameObject Display_Controller_Cosmos;
		public GameObject Display_Controller_HPR2;
		public GameObject Display_Controller_Index;
		public GameObject Display_Controller_Quest2;
		public GameObject Display_Controller_Quest3;
		public GameObject Display_Controller_RiftS;
		public GameObject Display_Controller_Touch;
		public GameObject Display_Controller_Vive;
		public GameObject Display_Controller_WMR;
		public HandBuzzer_X Buzzer;
		public HandInput Input;
		public HandSource_X HandSource;
		public HandVibration_X Vibration;
		public Transform PalmTransform;
		public Transform PoseOverride;
		public bool IsInStreamlinedMode;
		public bool IsThisTheRightHand;
		public void Buzz(BuzzProfile_X a0) { }
		public void ForceSetInteractable(FVRInteractiveObject a0) { }
		public void RetrieveObject(FVRPhysicalObject a0) { }
		public void UpdateControllerDefinition() { }
	}
}
