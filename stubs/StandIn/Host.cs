// The stand-in engine loop. How a program or test drives it:
//   StandIn.Host.Reset();                                   // empty world, time 0, no lines, Random reseeded
//   var go = new GameObject("Lighter");                     // a live scene object (a Transform is made with it)
//   var lighter = go.AddComponent<Lighter>();               // Awake and OnEnable run at once (object is active)
//   var prefab = StandIn.Host.AsPrefab(new GameObject("Shell"));   // an asset: no messages, clones are live
//   StandIn.Host.Step();  StandIn.Host.RunSeconds(1.5f);    // frames of 0.02 s: Start, FixedUpdate/FVRFixedUpdate,
//                                                           // physics, Update/FVRUpdate, coroutines, LateUpdate, destroys
//   StandIn.Host.Send(go, "OnTriggerEnter", collider);      // an engine message to the object's MonoBehaviours
//   Assert.Contains("Sound: Lighter plays flick", StandIn.Host.Lines);   // what the host printed
//   Assert.Empty(StandIn.Host.Exceptions);                  // exceptions thrown by messages are logged, not rethrown
// Messages are called by name on the concrete class (public or not, most derived declaration first), like the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
	public static class Host
	{
		public const float DeltaTime = 0.02f;
		public static readonly List<string> Lines = new List<string>();
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static readonly List<Action> ResetHooks = new List<Action>();
		public static bool Quiet;
		public static Action<float> PhysicsStep;

		static Host() { PhysicsHost.Install(); }

		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

		public static void Print(string line)
		{
			Lines.Add(line);
			if (!Quiet)
				Console.WriteLine(line);
		}

		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_All)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components)
					c.m_Destroyed = true;
			}
			GameObject.s_All.Clear();
			MonoBehaviour.s_All.Clear();
			s_Coroutines.Clear();
			s_Destroys.Clear();
			Time.time = 0f;
			Time.frameCount = 0;
			Lines.Clear();
			Exceptions.Clear();
			PlayerPrefs.s_Floats.Clear();
			UnityEngine.Random.Reseed(12345);
			foreach (Action hook in ResetHooks.ToArray())
				hook();
		}

		// Marks a GameObject as an asset (a prefab): it and its children get no messages and are not found, but
		// Object.Instantiate makes live clones of it.
		public static GameObject AsPrefab(GameObject go)
		{
			bool was = go.activeInHierarchy;
			go.m_IsAsset = true;
			GameObject.ActivationChanged(go, was);
			return go;
		}

		public static void RunSeconds(float seconds)
		{
			Step((int)Math.Ceiling(seconds / DeltaTime - 1e-4));
		}

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
			{
				// As in the engine, the frame's time is set first: Start, the fixed step and Update all see it.
				Time.frameCount++;
				Time.time = (float)(Time.frameCount * 0.02);
				for (int k = 0; k < MonoBehaviour.s_All.Count; k++)
				{
					MonoBehaviour b = MonoBehaviour.s_All[k];
					if (b.m_OnEnabled && !b.m_Started && !b.m_Destroyed)
					{
						b.m_Started = true;
						Call(b, "Start");
					}
				}
				Broadcast("FixedUpdate");
				Broadcast("FVRFixedUpdate");
				if (PhysicsStep != null)
				{
					try { PhysicsStep(DeltaTime); }
					catch (Exception e) { LogException(e); }
				}
				Resume(true);
				Broadcast("Update");
				Broadcast("FVRUpdate");
				Resume(false);
				Broadcast("LateUpdate");
				DestroyDue();
			}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in MonoBehaviour.s_All.ToArray())
				if (b.m_OnEnabled && b.m_Started && !b.m_Destroyed)
					Call(b, message);
		}

		static void Resume(bool fixedStep)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				bool due;
				if (fixedStep)
					due = co.m_Wait == Coroutine.Wait.FixedUpdate;
				else if (co.m_Wait == Coroutine.Wait.Seconds)
					due = co.m_Frame < Time.frameCount && Time.time >= co.m_Until - 1e-4f;
				else
					due = co.m_Wait == Coroutine.Wait.Frame && co.m_Frame < Time.frameCount;
				if (due && !co.m_Done)
					co.Resume();
			}
			// A coroutine waiting on another one goes on as soon as that one has finished.
			var resumed = new HashSet<Coroutine>();
			for (bool again = true; again; )
			{
				again = false;
				foreach (Coroutine co in s_Coroutines.ToArray())
					if (!co.m_Done && co.m_Wait == Coroutine.Wait.Other && (co.m_Other == null || co.m_Other.m_Done) && resumed.Add(co))
					{
						co.Resume();
						again = true;
					}
			}
			s_Coroutines.RemoveAll(co => co.m_Done);
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Coroutines)
				if (ReferenceEquals(co.m_Owner, owner))
					co.m_Done = true;
		}

		public static void Send(GameObject go, string message) { Send(go, message, null, false); }

		public static void Send(GameObject go, string message, object arg) { Send(go, message, arg, true); }

		// Like the engine's physics messages: every MonoBehaviour of an active object, disabled ones too.
		static void Send(GameObject go, string message, object arg, bool hasArg)
		{
			if (go == null || !go.activeInHierarchy)
				return;
			foreach (Component c in go.m_Components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb != null && mb.m_Awoken && !mb.m_Destroyed)
					Invoke(mb, message, arg, hasArg);
			}
		}

		internal static void Call(MonoBehaviour b, string message) { Invoke(b, message, null, false); }

		static void Invoke(MonoBehaviour b, string message, object arg, bool hasArg)
		{
			Type argType = !hasArg ? typeof(void) : arg == null ? null : arg.GetType();
			Type type = b.GetType();
			string key = type.AssemblyQualifiedName + "|" + message + "|" + (argType == null ? "null" : argType.FullName);
			MethodInfo method;
			if (!s_Methods.TryGetValue(key, out method))
				s_Methods[key] = method = Find(type, message, hasArg, argType);
			if (method == null)
				return;
			try
			{
				object result = method.Invoke(b, method.GetParameters().Length == 0 ? null : new[] { arg });
				var routine = result as IEnumerator;
				if (routine != null && !b.m_Destroyed)
					b.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException ?? e);
			}
		}

		static MethodInfo Find(Type type, string message, bool hasArg, Type argType)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				MethodInfo bare = null;
				foreach (MethodInfo m in t.GetMethods(flags))
				{
					if (m.Name != message || m.IsGenericMethodDefinition || m.IsAbstract)
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && bare == null)
						bare = m;
					else if (hasArg && ps.Length == 1 && (argType == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsAssignableFrom(argType)))
						return m;
				}
				if (bare != null)
					return bare;
			}
			return null;
		}

		internal static void LogException(Exception e)
		{
			Exceptions.Add(e);
			Print("Exception: " + e.GetType().Name + ": " + e.Message);
		}

		internal static void ScheduleDestroy(Object obj, float due)
		{
			s_Destroys.Add(new KeyValuePair<Object, float>(obj, due));
		}

		static void DestroyDue()
		{
			while (true)
			{
				float now = Time.time + 1e-4f;
				List<KeyValuePair<Object, float>> due = s_Destroys.FindAll(d => d.Value <= now);
				if (due.Count == 0)
					return;
				s_Destroys.RemoveAll(d => d.Value <= now);
				foreach (KeyValuePair<Object, float> d in due)
					DestroyNow(d.Key);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
				return;
			var go = obj as GameObject;
			if (go != null)
			{
				var tree = new List<GameObject>();
				CollectTree(go, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g.m_Components.ToArray())
						if (c is MonoBehaviour)
							((MonoBehaviour)c).Disable();
				foreach (GameObject g in tree)
					foreach (Component c in g.m_Components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c).m_Awoken && !c.m_Destroyed)
							Call((MonoBehaviour)c, "OnDestroy");
				foreach (GameObject g in tree)
				{
					g.m_Destroyed = true;
					GameObject.s_All.Remove(g);
					foreach (Component c in g.m_Components)
						Kill(c);
				}
				go.transform.Attach(null);
				return;
			}
			var comp = obj as Component;
			if (comp == null)
			{
				obj.m_Destroyed = true;
				return;
			}
			if (comp is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			var mb = comp as MonoBehaviour;
			if (mb != null)
			{
				mb.Disable();
				if (mb.m_Awoken && !mb.m_Destroyed)
					Call(mb, "OnDestroy");
			}
			comp.m_GameObject.m_Components.Remove(comp);
			Kill(comp);
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.m_Children)
				CollectTree(child.gameObject, tree);
		}

		static void Kill(Component c)
		{
			c.m_Destroyed = true;
			var mb = c as MonoBehaviour;
			if (mb != null)
			{
				MonoBehaviour.s_All.Remove(mb);
				StopCoroutines(mb);
			}
		}
	}
}
