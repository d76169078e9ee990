// Stand-in for UnityEngine.SceneManagement.Scene (the engine cannot be had here): the one scene; rootCount counts the live root GameObjects.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int rootCount
		{
			get
			{
				int n = 0;
				foreach (GameObject go in GameObject.s_All)
					if (go.transform.m_Parent == null && !go.m_IsAsset)
						n++;
				return n;
			}
		}
	}
}
