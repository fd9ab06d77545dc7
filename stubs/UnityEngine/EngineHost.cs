// Engine stand-in (UnityEngine replacement for running the game on .NET): the host hook (NOT Unity API) that runs frames, scenes and resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// What the Unity player does around the scripts: the frame loop, scene loading and the registry of live objects.
	/// Frame order in Step: time → input edges → Start → FixedUpdate (0.02 s steps of scaled time) → Update →
	/// coroutines (null, WaitForSeconds, AsyncOperation, Coroutine) → InvokeRepeating → FrameUpdate → LateUpdate →
	/// WaitForEndOfFrame coroutines → pending Destroy → pending scene loads (→ OnLevelWasLoaded).
	/// </summary>
	public static class EngineHost
	{
		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<(string Name, bool Additive, AsyncOperation Op)> s_PendingLoads = new List<(string, bool, AsyncOperation)>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static readonly List<string> s_SceneOrder = new List<string>();
		static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static float s_FixedAccumulator;

		public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");

		// Folder returned by Application.dataPath.
		public static string DataPath = Path.Combine(AppContext.BaseDirectory, "Data");

		public static bool QuitRequested { get; internal set; }

		// Raised once per frame after Update and coroutines, before LateUpdate.
		public static event Action FrameUpdate;

		// Raised after each FixedUpdate pass, where the engine sends trigger and collision messages.
		public static event Action PhysicsStep;

		// Every Debug line as printed (warnings and errors prefixed).
		public static event Action<string> Log;

		public static void Step(float deltaTime)
		{
			float scaled = deltaTime * Time.timeScale;
			Time.unscaledDeltaTime = deltaTime;
			Time.deltaTime = scaled;
			Time.time += scaled;
			Time.realtimeSinceStartup += deltaTime;
			Time.frameCount++;
			Input.HostBeginFrame();

			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.IsLive && !mb.m_Started)
				{
					mb.m_Started = true;
					Messages.Send(mb, "Start");
				}
			}

			s_FixedAccumulator += scaled;
			for (int steps = 0; s_FixedAccumulator >= Time.FixedStep - 1e-6f; steps++)
			{
				if (steps == 10)
				{
					s_FixedAccumulator = 0f;
					break;
				}
				s_FixedAccumulator -= Time.FixedStep;
				Time.deltaTime = Time.FixedStep;
				SendToStarted("FixedUpdate");
				try
				{
					PhysicsStep?.Invoke();
				}
				catch (Exception e)
				{
					Debug.LogExceptionInternal(e);
				}
			}
			Time.deltaTime = scaled;

			SendToStarted("Update");
			Scheduler.RunCoroutines(false);
			Scheduler.RunInvokes();
			try
			{
				FrameUpdate?.Invoke();
			}
			catch (Exception e)
			{
				Debug.LogExceptionInternal(e);
			}
			SendToStarted("LateUpdate");
			GuiLabels.Clear();
			SendToStarted("OnGUI");
			s_PressedGuiButton = null;
			Scheduler.RunCoroutines(true);
			RunPendingDestroys();
			RunPendingLoads();
		}

		public static void Reset()
		{
			// Repeated, since OnDisable/OnDestroy may create objects (e.g. a singleton) while the world is torn down.
			for (int pass = 0; pass < 10 && s_GameObjects.Exists(go => !go.m_Destroyed); pass++)
			{
				foreach (GameObject go in s_GameObjects.ToArray())
				{
					if (!go.m_Destroyed && (object)go.transform.m_Parent == null)
					{
						DestroyGameObject(go);
					}
				}
			}
			s_GameObjects.Clear();
			s_Behaviours.Clear();
			s_PendingDestroys.Clear();
			s_PendingLoads.Clear();
			s_Scenes.Clear();
			s_SceneOrder.Clear();
			s_Resources.Clear();
			s_FixedAccumulator = 0f;
			PhysicsStep = null;
			Scheduler.Clear();
			Resources.ClearCache();
			Time.Reset();
			Input.HostReset();
			Application.Reset();
			Network.Reset();
			Physics.Reset();
			QuitRequested = false;
			GuiLabels.Clear();
			s_PressedGuiButton = null;
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!s_Scenes.ContainsKey(name))
			{
				s_SceneOrder.Add(name);
			}
			s_Scenes[name] = build;
		}

		// The object is what Resources.Load returns for the path; a GameObject becomes an asset (out of the scene).
		public static void RegisterResource(string path, Object asset)
		{
			if (asset is GameObject go)
			{
				go.SetAsset(true);
				go.RefreshActiveState();
			}
			s_Resources[path] = asset;
		}

		// The texts of the boxes, buttons and labels drawn in the last OnGUI pass.
		public static readonly List<string> GuiLabels = new List<string>();

		// Presses the GUI button with this text in the next OnGUI pass, as a click would.
		public static void PressGuiButton(string text)
		{
			s_PressedGuiButton = text;
		}

		internal static string s_PressedGuiButton;

		public static void SetKey(KeyCode key, bool down)
		{
			Input.HostSetKey(key, down);
		}

		public static void SetInputString(string s)
		{
			Input.HostSetString(s);
		}

		// Sends a message to every behaviour on an active object that has a method of that name (any access level).
		public static void SendToAll(string message, params object[] args)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy)
				{
					Messages.Send(mb, message, args);
				}
			}
		}

		internal static void Register(GameObject go)
		{
			s_GameObjects.Add(go);
		}

		internal static void Register(MonoBehaviour mb)
		{
			s_Behaviours.Add(mb);
		}

		internal static List<GameObject> SceneObjects()
		{
			return s_GameObjects.FindAll(go => !go.m_IsAsset && !go.m_Destroyed);
		}

		internal static bool TryGetResource(string path, out Object asset)
		{
			return s_Resources.TryGetValue(path, out asset) && asset;
		}

		internal static void RaiseLog(string line)
		{
			Log?.Invoke(line);
		}

		internal static void QueueDestroy(Object obj, float when)
		{
			s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, when));
		}

		internal static AsyncOperation QueueLoad(string name, bool additive)
		{
			var op = new AsyncOperation();
			s_PendingLoads.Add((name, additive, op));
			return op;
		}

		static void SendToStarted(string message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.IsLive && mb.m_Started)
				{
					Messages.Send(mb, message);
				}
			}
		}

		static void RunPendingDestroys()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				List<KeyValuePair<Object, float>> due = s_PendingDestroys.FindAll(p => p.Value <= Time.time);
				if (due.Count == 0)
				{
					return;
				}
				s_PendingDestroys.RemoveAll(p => p.Value <= Time.time);
				foreach (KeyValuePair<Object, float> pending in due)
				{
					DestroyNow(pending.Key);
				}
			}
		}

		static void RunPendingLoads()
		{
			var loads = s_PendingLoads.ToArray();
			s_PendingLoads.Clear();
			foreach (var load in loads)
			{
				if (!load.Additive)
				{
					foreach (GameObject go in SceneObjects())
					{
						if (!go.m_Destroyed && (object)go.transform.m_Parent == null && !go.m_DontDestroyOnLoad)
						{
							DestroyGameObject(go);
						}
					}
					Application.s_LoadedLevelName = load.Name;
					Time.s_LevelLoadTime = Time.time;
				}
				if (s_Scenes.TryGetValue(load.Name, out Action build))
				{
					build();
				}
				else
				{
					Debug.Log("Scene '" + load.Name + "' has no registered builder; it loads empty.");
				}
				load.Op.isDone = true;
				if (!load.Additive)
				{
					int index = s_SceneOrder.IndexOf(load.Name);
					SendToAll("OnLevelWasLoaded", index);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj)
			{
				return;
			}
			if (obj is GameObject go)
			{
				DestroyGameObject(go);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead (" + obj.name + ").");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					SendDisable(mb);
					SendDestroy(mb);
				}
				MarkDestroyed(c);
				c.gameObject.m_Components.Remove(c);
			}
			else
			{
				obj.m_Destroyed = true;
			}
		}

		static void DestroyGameObject(GameObject root)
		{
			var objects = new List<GameObject>();
			CollectHierarchy(root, objects);
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					if (c is MonoBehaviour mb)
					{
						SendDisable(mb);
					}
				}
			}
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					if (c is MonoBehaviour mb)
					{
						SendDestroy(mb);
					}
				}
			}
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.m_Components)
				{
					MarkDestroyed(c);
				}
				go.m_Destroyed = true;
				s_GameObjects.Remove(go);
			}
			root.transform.AttachTo(null);
		}

		static void CollectHierarchy(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.transform.m_Children)
			{
				CollectHierarchy(child.gameObject, into);
			}
		}

		static void SendDisable(MonoBehaviour mb)
		{
			if (mb.m_EnableSent && !mb.m_Destroyed)
			{
				mb.m_EnableSent = false;
				Messages.Send(mb, "OnDisable");
			}
		}

		static void SendDestroy(MonoBehaviour mb)
		{
			if (mb.m_Awoken && !mb.m_Destroyed)
			{
				Messages.Send(mb, "OnDestroy");
			}
		}

		static void MarkDestroyed(Component c)
		{
			c.m_Destroyed = true;
			if (c is MonoBehaviour mb)
			{
				Scheduler.StopAll(mb);
				s_Behaviours.Remove(mb);
			}
		}
	}
}
