// Stand-in for UnityEngine.GameObject (the engine cannot be had here): a registered object with its Transform and
// components in the order added; AddComponent runs Awake/OnEnable at once when active (else on first activation);
// SetActive sends OnEnable/OnDisable down the hierarchy; GetComponent* search own components, then children depth-first.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();

		[NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized] internal bool m_ActiveSelf = true;
		[NonSerialized] internal bool m_IsAsset;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, typeof(Transform)) { }

		internal GameObject(string name, Type transformType)
		{
			m_Name = name;
			s_All.Add(this);
			AttachNew(transformType);
		}

		public Transform transform { get { return (Transform)m_Components[0]; } }
		/// <summary>
		/// Any int is kept. Unity accepts only layers 0 to 31 and reports an error for any other
		/// value.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is stored. Unity throws when a tag that is not defined is set, so a tag that
		/// passes here can fail in the engine.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public Scene scene { get { return new Scene { m_IsAsset = m_IsAsset }; } }
		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || m_IsAsset || !m_ActiveSelf)
					return false;
				Transform p = transform.m_Parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		// Active by activeSelf alone (prefab assets count too): what GetComponent*InChildren/InParent look at.
		internal bool ActiveChain
		{
			get
			{
				Transform p = transform.m_Parent;
				return m_ActiveSelf && (p == null || p.gameObject.ActiveChain);
			}
		}

		/// <summary>
		/// Only the strings are compared, so a tag that is not defined simply gives false. Unity
		/// also reports an error for that tag.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			ActivationChanged(this, was);
		}

		public T AddComponent<T>() where T : Component
		{
			if (typeof(Transform).IsAssignableFrom(typeof(T)))
				return (T)(Component)ReplaceTransform(typeof(T));
			Component c = AttachNew(typeof(T));
			if (activeInHierarchy)
				Wake(c);
			return (T)c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (c is T)
					return (T)(object)c;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			Collect(list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			if (includeInactive || ActiveChain)
				Collect(list, includeInactive, false);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			T[] all = GetComponentsInParent<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			var list = new List<T>();
			for (Transform t = transform; t != null; t = t.m_Parent)
				if (includeInactive || t.gameObject.ActiveChain)
					t.gameObject.Collect(list, true, true);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive, bool selfOnly)
		{
			foreach (Component c in m_Components)
				if (c is T)
					list.Add((T)(object)c);
			if (selfOnly)
				return;
			foreach (Transform child in transform.m_Children.ToArray())
				if (includeInactive || child.gameObject.m_ActiveSelf)
					child.gameObject.Collect(list, includeInactive, false);
		}

		internal Component AttachNew(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			var mb = c as MonoBehaviour;
			if (mb != null)
				MonoBehaviour.s_All.Add(mb);
			return c;
		}

		Transform ReplaceTransform(Type type)
		{
			Transform old = transform;
			if (old.GetType() == type)
				return old;
			var t = (Transform)Activator.CreateInstance(type, true);
			t.m_GameObject = this;
			t.m_LocalPosition = old.m_LocalPosition;
			t.m_LocalRotation = old.m_LocalRotation;
			t.m_LocalScale = old.m_LocalScale;
			t.m_Parent = old.m_Parent;
			if (t.m_Parent != null)
				t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
			t.m_Children.AddRange(old.m_Children);
			foreach (Transform child in t.m_Children)
				child.m_Parent = t;
			old.m_Destroyed = true;
			m_Components[0] = t;
			return t;
		}

		// Called after activeSelf or the parent changed: sends Awake/OnEnable or OnDisable if activeInHierarchy flipped.
		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now && !wasActive)
				Activate(go);
			else if (!now && wasActive)
				Deactivate(go);
		}

		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
				if (!c.m_Destroyed && go.activeInHierarchy)
					Wake(c);
			foreach (Transform child in go.transform.m_Children.ToArray())
				if (child.gameObject.activeInHierarchy)
					Activate(child.gameObject);
		}

		static void Wake(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (!mb.m_Awoken)
				{
					mb.m_Awoken = true;
					StandIn.Host.Call(mb, "Awake");
				}
				if (mb.enabled && !mb.m_OnEnabled && !mb.m_Destroyed && c.m_GameObject.activeInHierarchy)
				{
					mb.m_OnEnabled = true;
					StandIn.Host.Call(mb, "OnEnable");
				}
			}
			var audio = c as AudioSource;
			if (audio != null && audio.enabled && audio.playOnAwake && audio.clip != null)
				audio.Play();
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb != null)
				{
					mb.Disable();
					StandIn.Host.StopCoroutines(mb);
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
				if (child.gameObject.m_ActiveSelf)
					Deactivate(child.gameObject);
		}
	}
}
