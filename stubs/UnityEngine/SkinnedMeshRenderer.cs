// Stand-in for UnityEngine.SkinnedMeshRenderer (the engine cannot be had here): a Renderer with its mesh and blend shape weights.
using System.Collections.Generic;

namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		[System.NonSerialized] readonly Dictionary<int, float> m_Weights = new Dictionary<int, float>();

		public Mesh sharedMesh { get; set; }
		public void SetBlendShapeWeight(int index, float value) { m_Weights[index] = value; }

		public float GetBlendShapeWeight(int index)
		{
			float v;
			return m_Weights.TryGetValue(index, out v) ? v : 0f;
		}
	}
}
