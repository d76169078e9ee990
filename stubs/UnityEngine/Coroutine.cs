// Stand-in for UnityEngine.Coroutine (the engine cannot be had here): a running IEnumerator of a MonoBehaviour with what
// it waits for (next frame, seconds of scaled time, the next fixed step, another coroutine); StandIn.Host resumes it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, FixedUpdate, Other }

		internal readonly MonoBehaviour m_Owner;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal Wait m_Wait;
		internal float m_Until;
		internal int m_Frame;
		internal Coroutine m_Other;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Stack.Push(routine);
		}

		// Runs the routine up to its next yield and records what that yield waits for.
		internal void Resume()
		{
			while (!m_Done)
			{
				if (m_Owner == null)
				{
					m_Done = true;
					return;
				}
				IEnumerator top = m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					StandIn.Host.LogException(e);
					m_Done = true;
					return;
				}
				if (!more)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0)
						m_Done = true;
					continue;
				}
				object y = top.Current;
				m_Frame = Time.frameCount;
				var nested = y as IEnumerator;
				if (nested != null)
				{
					m_Stack.Push(nested);
					continue;
				}
				m_Wait = Wait.Frame;
				if (y is WaitForSeconds)
				{
					m_Wait = Wait.Seconds;
					m_Until = Time.time + ((WaitForSeconds)y).m_Seconds;
				}
				else if (y is WaitForFixedUpdate)
					m_Wait = Wait.FixedUpdate;
				else if (y is Coroutine)
				{
					m_Wait = Wait.Other;
					m_Other = (Coroutine)y;
				}
				return;
			}
		}
	}
}
