// Stand-in for FistVR.FVRFireArmAttachment (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRFireArmAttachment : FVRPhysicalObject
	{
		public FVRFireArmAttachmentMount curMount;
		public FVRPhysicalObject GetRootObject() { return default(FVRPhysicalObject); }
		public virtual void AttachToMount(FVRFireArmAttachmentMount a0, bool a1) { }
	}
}
