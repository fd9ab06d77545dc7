// Engine stand-in (UnityEngine replacement for running the game on .NET): game objects (components, activation, tags).
using System;
using System.Reflection;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal bool m_DontDestroyOnLoad;
		readonly Transform m_Transform;
		string m_Tag = "Untagged";

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_IsAsset = asset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			EngineHost.Register(this);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public NetworkView networkView
		{
			get { return GetComponent<NetworkView>(); }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is stored as the tag here, because no tag list exists; Unity throws a
			// UnityException when the tag is not defined in its tag manager.
			set { m_Tag = value; }
		}

		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for values
		/// outside that range.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_IsAsset || m_Destroyed)
				{
					return false;
				}
				Transform parent = m_Transform.m_Parent;
				return (object)parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf != value)
			{
				m_ActiveSelf = value;
				RefreshActiveState();
			}
		}

		/// <summary>
		/// This only compares the strings, so a tag that is not defined simply gives false; Unity
		/// logs an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (require.m_Type0 != null && GetComponent(require.m_Type0) == null)
				{
					AddComponent(require.m_Type0);
				}
			}
			Component c = AttachComponent(type);
			if (c is MonoBehaviour mb)
			{
				mb.Refresh();
			}
			return c;
		}

		// Creates and attaches a component without sending any message.
		internal Component AttachComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour)
			{
				FillSerializedDefaults(c, 0);
			}
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour mb)
			{
				EngineHost.Register(mb);
			}
			return c;
		}

		// What Unity's serializer gives a new script: serialized strings, arrays, lists and [Serializable] classes
		// of the game are never null.
		static void FillSerializedDefaults(object target, int depth)
		{
			for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.GetValue(target) != null)
					{
						continue;
					}
					Type ft = f.FieldType;
					object value = null;
					if (ft == typeof(string))
					{
						value = "";
					}
					else if (ft.IsArray)
					{
						value = Array.CreateInstance(ft.GetElementType(), 0);
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					{
						value = Activator.CreateInstance(ft);
					}
					else if (depth < 7 && ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(ft)
						&& !typeof(Delegate).IsAssignableFrom(ft) && ft.Assembly != typeof(object).Assembly && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						value = Activator.CreateInstance(ft);
						FillSerializedDefaults(value, depth + 1);
					}
					if (value != null)
					{
						f.SetValue(target, value);
					}
				}
			}
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			Collect(list, false, false);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			var list = new List<T>();
			Collect(list, true, false);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(list, true, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool children, bool includeInactive)
		{
			if (children && !includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in m_Components)
			{
				if (c is T t && !c.m_Destroyed)
				{
					list.Add(t);
				}
			}
			if (children)
			{
				foreach (Transform child in m_Transform.m_Children)
				{
					child.gameObject.Collect(list, true, includeInactive);
				}
			}
		}

		// Sends Awake/OnEnable/OnDisable to the behaviours of this object and its children as their active state now asks.
		internal void RefreshActiveState()
		{
			foreach (Component c in m_Components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					mb.Refresh();
				}
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.gameObject.RefreshActiveState();
			}
		}

		internal void SetAsset(bool asset)
		{
			m_IsAsset = asset;
			foreach (Transform child in m_Transform.m_Children)
			{
				child.gameObject.SetAsset(asset);
			}
		}
	}
}
