// Stand-in for FistVR.HeadAttachmentInteraction (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class HeadAttachmentInteraction : FVRInteractiveObject
	{
		public HeadAttachment Attachment;
		public void Remove(FVRViveHand a0) { }
	}
}
