using UnityEngine;

/// <summary>
/// A behaviour with one live instance. Instance finds the live instance (a subclass counts) or
/// creates one on a new GameObject; a created instance survives scene loads unless
/// DestroyOnSceneChange is set by then. OnSingletonCreate runs once, when the instance is set up.
/// </summary>
public class ManualSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public bool DestroyOnSceneChange { get; set; }

	public static T Instance
	{
		get
		{
			if( _instance == null )
			{
				T found = FindObjectOfType( typeof(T) ) as T;
				if( found != null )
				{
					( found as ManualSingleton<T> ).SetUpSingleton();
				}
				else
				{
					GameObject go = new GameObject( typeof(T).Name );
					go.AddComponent<T>();
					if( !( _instance as ManualSingleton<T> ).DestroyOnSceneChange )
					{
						DontDestroyOnLoad( go );
					}
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Whether a live instance exists; never creates one.
	/// </summary>
	public static bool Exists()
	{
		return _instance != null || FindObjectOfType( typeof(T) ) != null;
	}

	public virtual void OnSingletonCreate()
	{
	}

	protected virtual void Awake()
	{
		if( _instance == null )
		{
			SetUpSingleton();
		}
	}

	private void SetUpSingleton()
	{
		_instance = this as T;
		OnSingletonCreate();
	}
}
