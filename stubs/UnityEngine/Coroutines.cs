// Engine stand-in (UnityEngine replacement for running the game on .NET): coroutines, yield instructions and the Invoke scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// Only isDone is kept here; Unity's AsyncOperation also has progress, priority and
	/// allowSceneActivation.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		readonly List<Coroutine> m_Waiters = new List<Coroutine>();
		internal bool m_Done;
		internal object m_Wait;
		internal int m_WaitFrame;
		internal float m_WaitUntil;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Stack.Push(routine);
		}

		// Runs the routine to its next yield; a yielded IEnumerator runs to completion first, as a nested routine.
		internal void Advance()
		{
			while (!m_Done)
			{
				if (m_Owner.m_Destroyed || !m_Owner.gameObject.activeInHierarchy)
				{
					m_Done = true;
					return;
				}
				if (m_Stack.Count == 0)
				{
					Complete();
					return;
				}
				IEnumerator routine = m_Stack.Peek();
				bool moved;
				try
				{
					moved = routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogExceptionInternal(e);
					m_Done = true;
					return;
				}
				if (m_Done)
				{
					return;
				}
				if (!moved)
				{
					m_Stack.Pop();
					continue;
				}
				object yielded = routine.Current;
				if (yielded is IEnumerator nested)
				{
					m_Stack.Push(nested);
					continue;
				}
				if (yielded is Coroutine other)
				{
					if (other.m_Done)
					{
						continue;
					}
					other.m_Waiters.Add(this);
				}
				m_Wait = yielded;
				m_WaitFrame = Time.frameCount;
				if (yielded is WaitForSeconds wait)
				{
					m_WaitUntil = Time.time + wait.m_Seconds;
				}
				return;
			}
		}

		void Complete()
		{
			m_Done = true;
			foreach (Coroutine waiter in m_Waiters)
			{
				if (!waiter.m_Done && waiter.m_Wait == this)
				{
					waiter.m_Wait = null;
					waiter.Advance();
				}
			}
			m_Waiters.Clear();
		}

		internal bool IsReady(bool endOfFrame)
		{
			if (m_Done)
			{
				return false;
			}
			if (m_Wait is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame)
			{
				return false;
			}
			switch (m_Wait)
			{
				case WaitForSeconds _:
					return Time.time >= m_WaitUntil && Time.frameCount > m_WaitFrame;
				case AsyncOperation op:
					return op.isDone && Time.frameCount > m_WaitFrame;
				case Coroutine other:
					return other.m_Done;
				default:
					return Time.frameCount > m_WaitFrame;
			}
		}
	}

	/// <summary>
	/// Runs the coroutines and Invoke calls of all behaviours; EngineHost calls the phases each frame.
	/// </summary>
	static class Scheduler
	{
		sealed class InvokeCall
		{
			internal MonoBehaviour Owner;
			internal string Method;
			internal float Next;
			internal float Rate;
		}

		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeCall> s_Invokes = new List<InvokeCall>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine was given a null routine on " + owner.name);
				return null;
			}
			if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(owner, routine);
			s_Coroutines.Add(coroutine);
			coroutine.Advance();
			return coroutine;
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_Coroutines)
			{
				if (ReferenceEquals(c.m_Owner, owner))
				{
					c.m_Done = true;
				}
			}
		}

		internal static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.IsReady(endOfFrame))
				{
					c.m_Wait = null;
					c.Advance();
				}
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
		{
			s_Invokes.Add(new InvokeCall { Owner = owner, Method = method, Next = Time.time + time, Rate = rate });
		}

		internal static void RunInvokes()
		{
			foreach (InvokeCall call in s_Invokes.ToArray())
			{
				while (!call.Owner.m_Destroyed && Time.time >= call.Next)
				{
					if (!Messages.Send(call.Owner, call.Method))
					{
						Debug.LogError("Trying to Invoke method: " + call.Owner.GetType().Name + "." + call.Method + " couldn't be called.");
					}
					if (call.Rate <= 0f)
					{
						call.Owner = null;
						break;
					}
					call.Next += call.Rate;
				}
			}
			s_Invokes.RemoveAll(call => (object)call.Owner == null || call.Owner.m_Destroyed);
		}

		internal static void Clear()
		{
			foreach (Coroutine c in s_Coroutines)
			{
				c.m_Done = true;
			}
			s_Coroutines.Clear();
			s_Invokes.Clear();
		}
	}
}
