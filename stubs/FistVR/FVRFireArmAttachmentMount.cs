// Stand-in for FistVR.FVRFireArmAttachmentMount (the host game cannot be had here): a point that attachments snap to.
// MyObject is the object it sits on, Parent the object it ultimately belongs to (both default to the physical object
// above it); it lists what is mounted on it.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class FVRFireArmAttachmentMount : MonoBehaviour
	{
		public FVRPhysicalObject MyObject;
		public FVRPhysicalObject Parent;
		public HashSet<FVRFireArmAttachment> AttachmentsHash = new HashSet<FVRFireArmAttachment>();
		public List<FVRFireArmAttachment> AttachmentsList = new List<FVRFireArmAttachment>();

		private void Awake()
		{
			if (MyObject == null) MyObject = GetComponentInParent<FVRPhysicalObject>();
			if (Parent == null) Parent = MyObject;
		}

		// Follows mounts that sit on attachments down to the mount on the base object.
		public FVRFireArmAttachmentMount GetRootMount()
		{
			FVRFireArmAttachmentMount m = this;
			FVRFireArmAttachment a = m.MyObject as FVRFireArmAttachment;
			while (a != null && a.curMount != null)
			{
				m = a.curMount;
				a = m.MyObject as FVRFireArmAttachment;
			}
			return m;
		}

		public void CheckStatus()
		{
			AttachmentsList.RemoveAll(a => a == null || a.curMount != this);
			AttachmentsHash.RemoveWhere(a => a == null || a.curMount != this);
		}
	}
}
