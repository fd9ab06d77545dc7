// Engine stand-in (UnityEngine replacement for running the game on .NET): the base object (lifetime, cloning, destruction, lookup).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceID;

		int m_InstanceID = ++s_NextInstanceID;
		string m_Name = "";
		internal bool m_Destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		public HideFlags hideFlags { get; set; }

		internal virtual string GetName()
		{
			return m_Name;
		}

		internal virtual void SetName(string value)
		{
			m_Name = value ?? "";
		}

		internal void AssignNewInstanceID()
		{
			m_InstanceID = ++s_NextInstanceID;
			m_Destroyed = false;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		/// <summary>
		/// In this stub, a non-null argument that is not an engine object counts as equal when this
		/// object is destroyed, because it reaches Compare as null; Unity's Equals returns false
		/// for any such argument.
		/// </summary>
		public override bool Equals(object other)
		{
			return Compare(this, other as Object);
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		static bool IsAlive(Object o)
		{
			return (object)o != null && !o.m_Destroyed;
		}

		static bool Compare(Object a, Object b)
		{
			if ((object)a == null)
			{
				return !IsAlive(b);
			}
			if ((object)b == null)
			{
				return !IsAlive(a);
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object a, Object b)
		{
			return Compare(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !Compare(a, b);
		}

		public static implicit operator bool(Object o)
		{
			return IsAlive(o);
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, false, default(Vector3), default(Quaternion));
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, true, position, rotation);
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsAlive(obj))
			{
				EngineHost.QueueDestroy(obj, Time.time + t);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component c ? c.gameObject : null);
			if (IsAlive(go))
			{
				go.m_DontDestroyOnLoad = true;
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var result = new List<Object>();
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
				}
				foreach (Component c in go.m_Components)
				{
					if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					{
						result.Add(c);
					}
				}
			}
			// The array has the element type asked for, so callers can cast it (e.g. to NetworkView[]).
			Array array = Array.CreateInstance(type, result.Count);
			for (int i = 0; i < result.Count; i++)
			{
				array.SetValue(result[i], i);
			}
			return (Object[])array;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInInspector = 2
	}

	/// <summary>
	/// Instantiate: clones GameObject hierarchies (re-pointing references that point inside the clone) and
	/// other objects (memberwise, with their own copies of collections).
	/// </summary>
	static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null || original.m_Destroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if ((object)sourceGo == null)
			{
				Object copy = (Object)CloneObjectMemberwise(original);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneHierarchy(sourceGo, null, map, pairs);
			clone.name = sourceGo.name + "(Clone)";
			Transform src = sourceGo.transform;
			clone.transform.localPosition = placed ? position : src.position;
			clone.transform.localRotation = placed ? rotation : src.rotation;
			clone.transform.localScale = src.localScale;
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				CopyFields(pair.Key, pair.Value, map);
			}
			clone.RefreshActiveState();
			return (Object)map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(source.name, false);
			go.m_ActiveSelf = source.m_ActiveSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			go.hideFlags = source.hideFlags;
			Transform t = go.transform;
			map[source] = go;
			map[source.transform] = t;
			if ((object)parent != null)
			{
				t.AttachTo(parent);
			}
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
				{
					continue;
				}
				Component copy = go.AttachComponent(c.GetType());
				copy.hideFlags = c.hideFlags;
				if (c is Behaviour b)
				{
					((Behaviour)copy).m_Enabled = b.m_Enabled;
				}
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in source.transform.m_Children)
			{
				CloneHierarchy(child.gameObject, t, map, pairs);
			}
			return go;
		}

		/// <summary>
		/// Collects every instance field, private and non-serialized ones included, so clones get
		/// copies of all of them; Unity's Instantiate copies only serialized fields and leaves the
		/// others as the new object's constructor and field initializers set them.
		/// </summary>
		static FieldInfo[] FieldsOf(Type type)
		{
			if (!s_Fields.TryGetValue(type, out FieldInfo[] fields))
			{
				var list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						list.Add(f);
					}
				}
				fields = list.ToArray();
				s_Fields[type] = fields;
			}
			return fields;
		}

		// Values and strings are copied, engine objects inside the clone re-pointed (others shared), arrays, lists,
		// dictionaries and [Serializable] classes copied; delegates are not copied; any other reference is shared
		// unless the clone's own constructor already made one.
		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in FieldsOf(source.GetType()))
			{
				object value = f.GetValue(source);
				if (value is Delegate)
				{
					continue;
				}
				if (value != null && !IsCopied(value) && f.GetValue(target) != null)
				{
					continue;
				}
				f.SetValue(target, CopyValue(value, map));
			}
		}

		static bool IsCopied(object value)
		{
			Type t = value.GetType();
			return value is Object || value is string || t.IsValueType || t.IsArray || IsCollection(t) || IsSerializableClass(t);
		}

		static bool IsCollection(Type t)
		{
			if (!t.IsGenericType)
			{
				return false;
			}
			Type g = t.GetGenericTypeDefinition();
			return g == typeof(List<>) || g == typeof(Dictionary<,>) || g == typeof(HashSet<>);
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t)
				&& !typeof(Object).IsAssignableFrom(t);
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			if (map.TryGetValue(value, out object mapped))
			{
				return mapped;
			}
			if (value is Object)
			{
				return value;
			}
			Type t = value.GetType();
			if (t.IsArray)
			{
				var source = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					copy.SetValue(CopyValue(source.GetValue(i), map), i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (System.Collections.IList)Activator.CreateInstance(t);
				foreach (object item in (System.Collections.IList)value)
				{
					copy.Add(CopyValue(item, map));
				}
				return copy;
			}
			// Dictionaries and hash sets are copied here through their copy constructors, with
			// their items shared rather than mapped; Unity does not serialize these types, so its
			// clones keep whatever the field initializer made.
			if (IsCollection(t))
			{
				return Activator.CreateInstance(t, value);
			}
			if (t.IsValueType)
			{
				return value;
			}
			if (IsSerializableClass(t))
			{
				object copy = CloneMemberwise(value);
				// Recording the copy makes every field that pointed at the same instance point at
				// one shared copy; Unity's plain serialization gives each such field its own
				// separate copy.
				map[value] = copy;
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}

		static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static object CloneMemberwise(object value)
		{
			return s_MemberwiseClone.Invoke(value, null);
		}

		static object CloneObjectMemberwise(Object original)
		{
			var copy = (Object)CloneMemberwise(original);
			copy.AssignNewInstanceID();
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			map[original] = copy;
			foreach (FieldInfo f in FieldsOf(original.GetType()))
			{
				object value = f.GetValue(original);
				if (value != null && !(value is Object) && IsCopied(value))
				{
					f.SetValue(copy, CopyValue(value, map));
				}
			}
			return copy;
		}
	}
}
