// Stand-in for FistVR.HeadAttachment (the host game cannot be had here): a worn attachment whose mount swings between down (lerp 0) and up (lerp 1),
// posing MountArticulationTransform between MountArticulationValuesDownUp; Opening and Closing swing it there in half a second, then become Opened and Closed.
using UnityEngine;

namespace FistVR
{
	public class HeadAttachment : FVRPhysicalObject
	{
		public FVRPhysicalObject.Axis MountArticulationAxis;
		public FVRPhysicalObject.InterpStyle MountArticulationInterp;
		public HeadAttachment.MountArticulationState MAState;
		public Transform MountArticulationTransform;
		public Vector2 MountArticulationValuesDownUp;
		public float m_mountArticulationLerp;
		private const float ArticulationSpeed = 2f;

		// Opened and Closed take their end pose at once.
		public void SetArticulationState(HeadAttachment.MountArticulationState state)
		{
			MAState = state;
			if (state == MountArticulationState.MAState_Opened) m_mountArticulationLerp = 1f;
			else if (state == MountArticulationState.MAState_Closed) m_mountArticulationLerp = 0f;
			PoseArticulation();
		}

		public void Update()
		{
			if (MAState == MountArticulationState.MAState_Opening)
			{
				m_mountArticulationLerp = Mathf.MoveTowards(m_mountArticulationLerp, 1f, Time.deltaTime * ArticulationSpeed);
				if (m_mountArticulationLerp >= 1f) MAState = MountArticulationState.MAState_Opened;
			}
			else if (MAState == MountArticulationState.MAState_Closing)
			{
				m_mountArticulationLerp = Mathf.MoveTowards(m_mountArticulationLerp, 0f, Time.deltaTime * ArticulationSpeed);
				if (m_mountArticulationLerp <= 0f) MAState = MountArticulationState.MAState_Closed;
			}
			else return;
			PoseArticulation();
		}

		private void PoseArticulation()
		{
			if (MountArticulationTransform != null)
				SetAnimatedComponent(MountArticulationTransform, Mathf.Lerp(MountArticulationValuesDownUp.x, MountArticulationValuesDownUp.y, m_mountArticulationLerp), MountArticulationInterp, MountArticulationAxis);
		}

		public enum MountArticulationState { MAState_Closed, MAState_Closing, MAState_Opened, MAState_Opening }
	}
}
