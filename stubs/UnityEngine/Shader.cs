// Stand-in for UnityEngine.Shader (the engine cannot be had here): a named shader; PropertyToID gives each property name a stable id.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

		internal static string NameOf(int id)
		{
			foreach (KeyValuePair<string, int> pair in s_Ids)
				if (pair.Value == id)
					return pair.Key;
			return "#" + id;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_Ids.TryGetValue(name, out id))
				s_Ids[name] = id = s_Ids.Count + 1;
			return id;
		}

		public static Shader Find(string name) { return new Shader { name = name }; }
	}
}
