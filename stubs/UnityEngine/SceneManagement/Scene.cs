// Stand-in for UnityEngine.SceneManagement.Scene (the engine cannot be had here): the one scene; rootCount counts the live root GameObjects
// (an asset's scene is no loaded scene: 0).
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal bool m_IsAsset;

		public int rootCount
		{
			get
			{
				int n = 0;
				if (m_IsAsset)
					return 0;
				foreach (GameObject go in GameObject.s_All)
					if (go.transform.m_Parent == null && !go.m_IsAsset)
						n++;
				return n;
			}
		}
	}
}
