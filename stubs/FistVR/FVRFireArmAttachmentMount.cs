// Stand-in for FistVR.FVRFireArmAttachmentMount (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRFireArmAttachmentMount : MonoBehaviour
	{
		public FVRPhysicalObject MyObject;
		public FVRPhysicalObject Parent;
		public HashSet<FVRFireArmAttachment> AttachmentsHash;
		public List<FVRFireArmAttachment> AttachmentsList;
		public FVRFireArmAttachmentMount GetRootMount() { return default(FVRFireArmAttachmentMount); }
		public void CheckStatus() { }
	}
}
