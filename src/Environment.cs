/*
 * Supplies the game's platform services as static properties, all of them backed by Steam or the
 * local keyboard, and records the current game language. Setup must run before those properties
 * are used. It adds the SteamManager and SteamLobbies components to this GameObject, creates the
 * Steam load/save and keyboard capture objects, and then asks Steam for the language. After that,
 * each Unity frame Update passes control to the string input so typed characters are collected.
 */
using System.Net.NetworkInformation;
using JsonFx.Json;
using UnityEngine;
using System.IO;
using System;
using Ralritor.Infrastructure;
using Ralritor.Infrastructure.Steam;
using Mono.Nat;

public class Environment : ManualSingleton<Environment>
{
    [SerializeField]
    private SystemLanguage _systemLanguage;

    /// <summary>
    /// Null until Setup runs; the other two static service properties behave the same way.
    /// </summary>
    public static ILoadSave LoadSave { get; protected set; }

    public static INetworkServices NetworkServices { get; protected set; }

    public static IStringInput StringInput { get; protected set; }

    #region curr. language

    public SystemLanguage Language { get { return _systemLanguage; } }

    #endregion curr. language

    public override void OnSingletonCreate()
    {
        base.OnSingletonCreate();
    }

    public void Setup()
    {
        // Network services come first, so SteamManager is attached before the later Steam calls in
        // this method.
        NetworkServices = getPlatformNetwork();
        LoadSave = getPlatformLoadSave();
        StringInput = getPlatformStringInput();
        _systemLanguage = GetLanguage();
    }

    /// <summary>
    /// Maps Steam's lowercase language name to Unity's enum: "german" gives German, and an unlisted
    /// name such as "japanese" falls back to English.
    /// </summary>
    public SystemLanguage GetLanguage()
    {
        string lang = Steamworks.SteamApps.GetCurrentGameLanguage();

        switch (lang)
        {
            case "english":
                return SystemLanguage.English;

            case "french":
                return SystemLanguage.French;

            case "dutch":
                return SystemLanguage.Dutch;

            case "german":
                return SystemLanguage.German;

            case "italian":
                return SystemLanguage.Italian;

            case "russian":
                return SystemLanguage.Russian;

            case "spanish":
                return SystemLanguage.Spanish;

            default:
                return SystemLanguage.English;
        }
    }

    public void Update()
    {
        // Update can run before Setup has assigned StringInput, so a null input is skipped.
        if (StringInput != null)
        {
            StringInput.Update();
        }
    }

    public static string GetPlayerName(out bool isOnlineUsername)
    {
        isOnlineUsername = false;
        // The flag always ends true because this assignment overwrites the previous one.
        isOnlineUsername = true;
        return Steamworks.SteamFriends.GetPersonaName();
    }

    private IStringInput getPlatformStringInput()
    {
        return KeyboardStringCapture.Create();
    }

    /// <summary>
    /// Each call adds new components, so calling Setup twice leaves duplicate SteamManager and
    /// SteamLobbies components on the object.
    /// </summary>
    private INetworkServices getPlatformNetwork()
    {
        gameObject.AddComponent<SteamManager>();
        return gameObject.AddComponent<SteamLobbies>();
    }

    private ILoadSave getPlatformLoadSave()
    {
        return SteamLoadSave.Create();
    }
}
