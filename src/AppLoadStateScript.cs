using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Start-up state that configures the application, loads settings, profile and config, then
/// preloads prefabs over several frames before loading audio.
/// </summary>
public class AppLoadStateScript : Script
{
    public string FinishedEvent;

    public override void OnEnter()
    {
        StartCoroutine(Load());
    }

    public IEnumerator Load()
    {
        Screen.showCursor = false;
        Screen.lockCursor = true;
        Application.runInBackground = true;
        Application.targetFrameRate = 100;
		// Create an instance of environment. This needs to be the very first class to be called.
		ManualSingleton<Environment>.Instance.Setup();
		// Initialise default settings before they are needed.
		ManualSingleton<Settings>.Instance.Init();
		// The profile is loaded after Settings.Init, so defaults exist before profile values are
		// read.
		ManualSingleton<ProfileManager>.Instance.LoadProfile();

		// Load the main config.
        ManualSingleton<Config>.Instance.Load();

        // Be nice and wait for 1 frame.
        yield return new WaitForEndOfFrame();

        // BaseAvatarBox is preloaded by itself before the avatar list.
        ManualSingleton<PrefabFactory>.Instance.Preload("BaseAvatarBox");
        yield return new WaitForEndOfFrame();

        // Preload avatars and ranged prefabs, one per frame.
        Debug.Log("Preload the characters' Avatar prefabs");
        string[] avatarPrefabs = new string[]
        {
            "AntiHeroAvatar",
            "NeapolitanAvatar",
            "WerewandaAvatar",
            "IndieAvatar",
            "BunnyAvatar",
            "JudgeAvatar",
            "WobotAvatar",
            "PirateAvatar",
            "AIAvatar"
        };

        // Each preload is followed by a frame wait, which spreads instantiation cost so no single
        // frame stalls.
        foreach (string prefab in avatarPrefabs)
        {
            ManualSingleton<PrefabFactory>.Instance.Preload(prefab);
            yield return new WaitForEndOfFrame();
        }

        Debug.Log("Preload the characters' Ranged prefabs");
        // Ranged prefabs followed by various items
        string[] otherPrefabs = new string[]
        {
            "RangedAntiHero",
            "RangedNeapolitan",
            "RangedWerewanda",
            "RangedIndie",
            "RangedBunny",
            "RangedPirate",
            "RangedAI",
            "Explosion",
            "SwagBag",
            "RaceCheckpoint",
            "Coin",
            "DamagedCoin",
            "KOTH"
        };

        foreach (string prefab in otherPrefabs)
        {
            ManualSingleton<PrefabFactory>.Instance.Preload(prefab);
            yield return new WaitForEndOfFrame();
        }

        //Load the Audio banks here.
        ManualSingleton<SoundManager>.Instance.LoadEventBank("AudioBank");

        if (!string.IsNullOrEmpty(FinishedEvent))
        {
            TriggerEvent(FinishedEvent);
        }
        yield return null;
    }
}
