// Stand-in for UnityEngine.Renderer (the engine cannot be had here): enabled, shared materials, the renderer's own
// material instance (made from the shared one on first use of material/materials, as Unity does) and a property block.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		[NonSerialized] bool m_Instanced;
		[NonSerialized] MaterialPropertyBlock m_Block = new MaterialPropertyBlock();

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { m_Materials = new[] { value }; m_Instanced = false; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
		}

		public Material material
		{
			get { Material[] all = materials; return all.Length > 0 ? all[0] : null; }
			set { sharedMaterial = value; m_Instanced = true; }
		}

		public Material[] materials
		{
			get
			{
				if (!m_Instanced)
				{
					for (int i = 0; i < m_Materials.Length; i++)
						if (m_Materials[i] != null)
							m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
					m_Instanced = true;
				}
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; m_Instanced = true; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_Block = new MaterialPropertyBlock();
			if (properties != null)
				foreach (var pair in properties.m_Values)
					m_Block.m_Values[pair.Key] = pair.Value;
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.m_Values.Clear();
			foreach (var pair in m_Block.m_Values)
				dest.m_Values[pair.Key] = pair.Value;
		}
	}
}
