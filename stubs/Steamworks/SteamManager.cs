// Steam client stand-in (Steamworks replacement for running the game on .NET): the behaviour that runs Steam.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	private static SteamManager instance;

	// One manager runs Steam; a second one removes itself.
	private void Awake()
	{
		if (instance != null)
		{
			Destroy(this);
			return;
		}
		instance = this;
		if (!SteamAPI.Init())
		{
			Debug.LogError("[Steamworks] SteamAPI.Init() failed");
		}
	}

	private void Update()
	{
		if (instance == this)
		{
			SteamAPI.RunCallbacks();
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
			SteamAPI.Shutdown();
		}
	}
}
