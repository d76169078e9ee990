// Stand-in for UnityEngine.MonoBehaviour (the engine cannot be had here): the engine's per-script state (awake, enabled
// in an active object, started) and coroutines, which StandIn.Host resumes at Unity's points of the frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal static readonly List<MonoBehaviour> s_All = new List<MonoBehaviour>();

		[NonSerialized] internal bool m_Awoken;
		[NonSerialized] internal bool m_OnEnabled;
		[NonSerialized] internal bool m_Started;

		internal void Disable()
		{
			if (!m_OnEnabled)
				return;
			m_OnEnabled = false;
			StandIn.Host.Call(this, "OnDisable");
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (m_Destroyed || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			StandIn.Host.s_Coroutines.Add(co);
			co.Resume();
			return co;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.m_Done = true;
		}
	}
}
