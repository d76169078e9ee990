// Stand-in for UnityEngine.LineRenderer (the engine cannot be had here): a Renderer holding its line's points.
using System.Collections.Generic;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		List<Vector3> m_Positions = new List<Vector3>();

		public bool useWorldSpace { get; set; } = true;

		public int positionCount
		{
			get { return m_Positions.Count; }
			set
			{
				while (m_Positions.Count > value)
					m_Positions.RemoveAt(m_Positions.Count - 1);
				while (m_Positions.Count < value)
					m_Positions.Add(Vector3.zero);
			}
		}

		/// <summary>
		/// An index at or past positionCount throws ArgumentOutOfRangeException from the list.
		/// Unity logs an error instead.
		/// </summary>
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_Positions[index]; }

		public void SetPositions(Vector3[] positions)
		{
			for (int i = 0; i < positions.Length && i < m_Positions.Count; i++)
				m_Positions[i] = positions[i];
		}
	}
}
