// Engine stand-in (UnityEngine replacement for running the game on .NET): components attached to game objects.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject.transform; }
		}

		public Renderer renderer
		{
			get { return m_GameObject.GetComponent<Renderer>(); }
		}

		public Collider collider
		{
			get { return m_GameObject.GetComponent<Collider>(); }
		}

		public Rigidbody rigidbody
		{
			get { return m_GameObject.GetComponent<Rigidbody>(); }
		}

		public Camera camera
		{
			get { return m_GameObject.GetComponent<Camera>(); }
		}

		public NetworkView networkView
		{
			get { return m_GameObject.GetComponent<NetworkView>(); }
		}

		internal override string GetName()
		{
			return (object)m_GameObject != null ? m_GameObject.name : base.GetName();
		}

		internal override void SetName(string value)
		{
			if ((object)m_GameObject != null)
			{
				m_GameObject.name = value;
			}
			else
			{
				base.SetName(value);
			}
		}

		public bool CompareTag(string tag)
		{
			return m_GameObject.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}
	}

	/// <summary>
	/// Each attribute here names only one required type; Unity's RequireComponent also has
	/// constructors taking two or three types.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}
}
