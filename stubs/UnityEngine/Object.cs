// Stand-in for UnityEngine.Object (the engine cannot be had here): name, Unity's fake null (a destroyed object equals null),
// Destroy at the end of the frame (StandIn.Host runs it), FindObject(s)OfType over live active objects, and Instantiate that
// clones a GameObject hierarchy the way Unity's serializer does (serialized fields copied, in-hierarchy references remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal string m_Name = "";
		[NonSerialized] internal bool m_Destroyed;

		/// <summary>
		/// A destroyed object's name is still returned here. Unity throws MissingReferenceException
		/// when a destroyed object's name is read.
		/// </summary>
		public string name
		{
			get
			{
				var c = this as Component;
				return c != null && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
			}
			set
			{
				var c = this as Component;
				if (c != null && c.m_GameObject != null)
					c.m_GameObject.m_Name = value;
				else
					m_Name = value;
			}
		}

		static bool Alive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.m_Destroyed;
		}

		public static implicit operator bool(Object a) { return Alive(a); }

		public static bool operator ==(Object a0, Object a1)
		{
			if (ReferenceEquals(a0, null))
				return !Alive(a1);
			if (ReferenceEquals(a1, null))
				return !Alive(a0);
			return ReferenceEquals(a0, a1);
		}

		public static bool operator !=(Object a0, Object a1) { return !(a0 == a1); }

		public override bool Equals(object other)
		{
			return (other == null || other is Object) && this == (Object)other;
		}

		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (Alive(obj))
				StandIn.Host.ScheduleDestroy(obj, Time.time + Math.Max(0f, t));
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					continue;
				if (go is T)
					found.Add((T)(Object)go);
				foreach (Component c in go.m_Components)
					if (c is T)
						found.Add((T)(Object)c);
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return Clone(original, null, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return Clone(original, parent, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Clone(original, null, true, position, rotation);
		}

		static T Clone<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
		{
			if (!Alive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if (src == null && original is Component)
				src = ((Component)(Object)original).m_GameObject;
			if (src == null)
			{
				// Assets other than Material are copied memberwise, so list and array fields stay
				// shared with the original. Unity's Instantiate gives the copy its own serialized
				// lists and arrays.
				var copy = original is Material ? new Material((Material)(Object)original) : (Object)original.MemberwiseClone();
				copy.m_Name = original.name + "(Clone)";
				return (T)copy;
			}

			var map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(src, null, map);
			root.m_Name = src.m_Name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, map);

			Transform rt = root.transform;
			if (parent != null)
				rt.Attach(parent);
			else if (placed)
			{
				rt.m_LocalPosition = position;
				rt.m_LocalRotation = rotation;
			}
			else
			{
				rt.m_LocalPosition = src.transform.position;
				rt.m_LocalRotation = src.transform.rotation;
			}
			if (root.activeInHierarchy)
				GameObject.Activate(root);
			return original is GameObject ? (T)(Object)root : (T)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.m_Name, src.transform.GetType());
			map[src] = go;
			map[src.transform] = go.transform;
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.layer = src.layer;
			go.tag = src.tag;
			if (parent != null)
				go.transform.Attach(parent);
			for (int i = 1; i < src.m_Components.Count; i++)
				map[src.m_Components[i]] = go.AttachNew(src.m_Components[i].GetType());
			foreach (Transform child in src.transform.m_Children)
				CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		// Unity's serializer: public or [SerializeField] fields (engine types: all their fields), never [NonSerialized],
		// static, const or readonly ones; references into the cloned hierarchy point at the counterparts.
		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						continue;
					object value;
					if (CopyValue(f.GetValue(from), f.FieldType, map, 0, out value))
						f.SetValue(to, value);
				}
			}
		}

		static bool CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = value;
			if (type.IsPrimitive || type.IsEnum || type == typeof(string))
				return true;
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object target;
				if (value != null && map.TryGetValue((Object)value, out target))
					result = target;
				return true;
			}
			if (depth > 10)
				return false;
			if (type.IsArray && type.GetArrayRank() == 1)
			{
				if (value == null)
					return true;
				var from = (Array)value;
				Type et = type.GetElementType();
				Array to = Array.CreateInstance(et, from.Length);
				for (int i = 0; i < from.Length; i++)
				{
					object item;
					if (!CopyValue(from.GetValue(i), et, map, depth + 1, out item))
						return false;
					to.SetValue(item, i);
				}
				result = to;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (value == null)
					return true;
				Type et = type.GetGenericArguments()[0];
				var to = (IList)Activator.CreateInstance(type);
				foreach (object element in (IList)value)
				{
					object item;
					if (!CopyValue(element, et, map, depth + 1, out item))
						return false;
					to.Add(item);
				}
				result = to;
				return true;
			}
			if (type.IsValueType && type.Namespace != null && type.Namespace.StartsWith("UnityEngine"))
				return true;
			if (!type.IsDefined(typeof(SerializableAttribute), false) || type.IsAbstract || type.IsInterface || (type.Namespace ?? "").StartsWith("System"))
				return false;
			if (value == null)
			{
				if (type.IsValueType)
					return true;
				value = Activator.CreateInstance(type, true);
			}
			object copy = Activator.CreateInstance(type, true);
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						continue;
					object item;
					if (CopyValue(f.GetValue(value), f.FieldType, map, depth + 1, out item))
						f.SetValue(copy, item);
				}
			}
			result = copy;
			return true;
		}
	}
}
