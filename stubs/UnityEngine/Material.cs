// Stand-in for UnityEngine.Material (the engine cannot be had here): a shader and the property values and keywords set
// on it; HasProperty is true for a property that has a value (set it on a test's material to declare it).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
		readonly HashSet<string> m_Keywords = new HashSet<string>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_Values = new Dictionary<string, object>(source.m_Values);
			m_Keywords = new HashSet<string>(source.m_Keywords);
		}

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public bool HasProperty(string name) { return m_Values.ContainsKey(name); }
		public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
		public void SetColor(string name, Color value) { m_Values[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.NameOf(nameID), value); }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetFloat(string name, float value) { m_Values[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetTextureOffset(string name, Vector2 value) { m_Values[name + "_ST_Offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST_Offset", Vector2.zero); }

		T Get<T>(string name, T fallback)
		{
			object v;
			return m_Values.TryGetValue(name, out v) && v is T ? (T)v : fallback;
		}
	}
}
