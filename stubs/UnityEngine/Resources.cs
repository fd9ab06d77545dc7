// Engine stand-in (UnityEngine replacement for running the game on .NET): Resources.Load (text files, JSON data assets, registered and placeholder assets).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Loads from EngineHost.ResourcesRoot: a registered asset as is; TextAsset from path.txt/.json/.bytes/.csv/.xml or the
	/// bare path; a ScriptableObject type filled from path.json; any other type is a blank placeholder named after the
	/// path's last segment (a GameObject placeholder is an asset, outside the scene). Loaded assets are cached per path.
	/// </summary>
	public static class Resources
	{
		static readonly string[] s_Extensions = { ".txt", ".json", ".bytes", ".csv", ".xml", "" };
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			if (EngineHost.TryGetResource(path, out Object registered))
			{
				if (type.IsInstanceOfType(registered))
				{
					return registered;
				}
				if (registered is GameObject prefab && typeof(Component).IsAssignableFrom(type))
				{
					return FindComponent(prefab, type);
				}
			}
			string key = type.FullName + ":" + path;
			if (s_Cache.TryGetValue(key, out Object cached) && cached)
			{
				return cached;
			}
			Object loaded = LoadUncached(path, type);
			if ((object)loaded != null)
			{
				s_Cache[key] = loaded;
			}
			return loaded;
		}

		static Object FindComponent(GameObject go, Type type)
		{
			foreach (Component c in go.m_Components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		static Object LoadUncached(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			bool wantsText = type.IsAssignableFrom(typeof(TextAsset));
			if (wantsText || typeof(ScriptableObject).IsAssignableFrom(type))
			{
				string file = FindFile(path, typeof(ScriptableObject).IsAssignableFrom(type) ? new[] { ".json" } : s_Extensions);
				if (file != null)
				{
					Object asset = wantsText ? new TextAsset(File.ReadAllBytes(file)) : (Object)FillFromJson(File.ReadAllText(file), type);
					asset.name = name;
					return asset;
				}
				if (type != typeof(Object))
				{
					return null;
				}
			}
			// With no matching file, an Object or GameObject request gets a new blank asset
			// GameObject named after the path's last segment, where Unity returns null for a path
			// with no asset.
			if (type == typeof(Object) || type == typeof(GameObject))
			{
				return new GameObject(name, true);
			}
			// A component type likewise gets a placeholder here: a new asset GameObject carrying
			// that component, instead of Unity's null.
			if (typeof(Component).IsAssignableFrom(type))
			{
				return new GameObject(name, true).AttachComponent(type);
			}
			if (type.IsAbstract)
			{
				Debug.LogWarning("Resources.Load: no asset of abstract type " + type.Name + " at " + path);
				return null;
			}
			// Any other concrete type is built through its constructor, non-public ones included,
			// rather than giving Unity's null.
			var placeholder = (Object)Activator.CreateInstance(type, true);
			placeholder.name = name;
			return placeholder;
		}

		static string FindFile(string path, string[] extensions)
		{
			string full = Path.Combine(EngineHost.ResourcesRoot, path);
			string folder = Path.GetDirectoryName(full);
			string fileName = Path.GetFileName(full);
			foreach (string ext in extensions)
			{
				if (File.Exists(full + ext))
				{
					return full + ext;
				}
			}
			if (!Directory.Exists(folder))
			{
				return null;
			}
			// Unity's resource paths are not case-sensitive.
			foreach (string ext in extensions)
			{
				foreach (string candidate in Directory.GetFiles(folder))
				{
					if (string.Equals(Path.GetFileName(candidate), fileName + ext, StringComparison.OrdinalIgnoreCase))
					{
						return candidate;
					}
				}
			}
			return null;
		}

		internal static void ClearCache()
		{
			s_Cache.Clear();
		}

		static object FillFromJson(string json, Type type)
		{
			var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
			using (JsonDocument document = JsonDocument.Parse(json, options))
			{
				return FromJson(document.RootElement, type);
			}
		}

		// Unity's serialization rules: public or [SerializeField] instance fields, not [NonSerialized].
		static object FromJson(JsonElement e, Type type)
		{
			if (e.ValueKind == JsonValueKind.Null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type == typeof(string))
			{
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			}
			if (type.IsEnum)
			{
				return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString(), true) : Enum.ToObject(type, e.GetInt64());
			}
			if (type == typeof(bool))
			{
				return e.ValueKind == JsonValueKind.String ? bool.Parse(e.GetString()) : e.GetBoolean();
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				object number = e.ValueKind == JsonValueKind.String ? (object)e.GetString() : e.GetDouble();
				return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
			}
			if (typeof(Object).IsAssignableFrom(type) && (e.ValueKind == JsonValueKind.String || !typeof(ScriptableObject).IsAssignableFrom(type)))
			{
				string assetPath = e.ValueKind == JsonValueKind.String ? e.GetString() : null;
				return string.IsNullOrEmpty(assetPath) ? null : Load(assetPath, type);
			}
			if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				Array array = Array.CreateInstance(elementType, e.GetArrayLength());
				int i = 0;
				foreach (JsonElement item in e.EnumerateArray())
				{
					array.SetValue(FromJson(item, elementType), i++);
				}
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type elementType = type.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement item in e.EnumerateArray())
				{
					list.Add(FromJson(item, elementType));
				}
				return list;
			}
			object instance = Activator.CreateInstance(type, true);
			for (Type t = type; t != null && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
					{
						continue;
					}
					if (TryGetProperty(e, f.Name, out JsonElement value))
					{
						f.SetValue(instance, FromJson(value, f.FieldType));
					}
				}
			}
			return instance;
		}

		static bool TryGetProperty(JsonElement e, string name, out JsonElement value)
		{
			if (e.TryGetProperty(name, out value))
			{
				return true;
			}
			foreach (JsonProperty p in e.EnumerateObject())
			{
				if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					value = p.Value;
					return true;
				}
			}
			return false;
		}
	}
}
