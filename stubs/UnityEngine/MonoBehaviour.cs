// Engine stand-in (UnityEngine replacement for running the game on .NET): script behaviours and message dispatch by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_EnableSent;

		// Enabled, on an active object, and not destroyed: gets Start, Update and the other frame messages.
		internal bool IsLive
		{
			get { return m_EnableSent && !m_Destroyed; }
		}

		// Sends Awake, OnEnable or OnDisable as the behaviour's enabled flag and its object's active state ask.
		internal void Refresh()
		{
			if (m_Destroyed)
			{
				return;
			}
			if (gameObject.activeInHierarchy)
			{
				if (!m_Awoken)
				{
					m_Awoken = true;
					Messages.Send(this, "Awake");
					if (m_Destroyed || !gameObject.activeInHierarchy)
					{
						return;
					}
				}
				if (m_Enabled && !m_EnableSent)
				{
					m_EnableSent = true;
					Messages.Send(this, "OnEnable");
				}
				else if (!m_Enabled && m_EnableSent)
				{
					m_EnableSent = false;
					Messages.Send(this, "OnDisable");
				}
			}
			else
			{
				if (m_EnableSent)
				{
					m_EnableSent = false;
					Messages.Send(this, "OnDisable");
				}
				Scheduler.StopAll(this);
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Scheduler.Start(this, routine);
		}

		public void StopAllCoroutines()
		{
			Scheduler.StopAll(this);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Scheduler.AddInvoke(this, methodName, time, repeatRate);
		}
	}

	/// <summary>
	/// Finds message methods by name on a behaviour's class and its base classes (any access level), cached per type.
	/// A message method returning IEnumerator is run as a coroutine.
	/// </summary>
	static class Messages
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly object[] s_NoArgs = new object[0];

		static MethodInfo Find(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (s_Cache.TryGetValue(key, out MethodInfo found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				MethodInfo withoutArgs = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
					{
						continue;
					}
					int count = m.GetParameters().Length;
					if (count == argCount)
					{
						found = m;
						break;
					}
					if (count == 0)
					{
						withoutArgs = m;
					}
				}
				found = found ?? withoutArgs;
			}
			s_Cache[key] = found;
			return found;
		}

		internal static bool Has(MonoBehaviour target, string name, int argCount)
		{
			return Find(target.GetType(), name, argCount) != null;
		}

		// Calls the message if the behaviour has it; exceptions are logged, as the engine does, and do not stop the frame.
		internal static bool Send(MonoBehaviour target, string name, params object[] args)
		{
			args = args ?? s_NoArgs;
			MethodInfo method = Find(target.GetType(), name, args.Length);
			if (method == null)
			{
				return false;
			}
			try
			{
				object result = method.Invoke(target, method.GetParameters().Length == 0 ? s_NoArgs : args);
				if (result is IEnumerator routine)
				{
					Scheduler.Start(target, routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogExceptionInternal(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogExceptionInternal(e);
			}
			return true;
		}
	}
}
