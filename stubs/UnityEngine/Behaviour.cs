// Stand-in for UnityEngine.Behaviour (the engine cannot be had here): enabled; on a MonoBehaviour of an active object,
// switching it sends OnEnable/OnDisable.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				var mb = this as MonoBehaviour;
				if (mb == null || m_GameObject == null || m_Destroyed || !mb.m_Awoken)
					return;
				if (!value)
					mb.Disable();
				else if (!mb.m_OnEnabled && m_GameObject.activeInHierarchy)
				{
					mb.m_OnEnabled = true;
					StandIn.Host.Call(mb, "OnEnable");
				}
			}
		}
	}
}
