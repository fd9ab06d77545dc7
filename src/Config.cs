/*
 * Singleton that loads the game configuration and keeps the user's match setting presets. Load
 * must run before the settings properties and definition lookups are used: it parses the JSON text
 * asset into ConfigData and runs PostLoad to build its lookup dictionaries, reads saved user
 * presets through Environment.LoadSave, then copies the named starting preset into
 * CurrentMatchSettings. Lookups check the config's presets first and user presets second, so a
 * user preset with the same name as a config preset is never returned. The CUSTOM entry holds
 * unsaved edits, and SaveUserMatchSettings leaves it out of the written file while keeping it in
 * memory.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

using Ralritor;
using Ralritor.Infrastructure;

public class Config : ManualSingleton<Config>
{
    [SerializeField]
    private string ConfigFileResourcePath = "Config";
    [SerializeField]
    private string UserMatchSettingsPath = "userMatchSettings.dat";

    /// <summary>
    /// Stays null until Load succeeds; the settings properties and definition lookups below all
    /// read through it.
    /// </summary>
    private ConfigData _configData;
    /// <summary>
    /// User presets keyed by MatchSettings.Name; loadUserMatchSettings replaces this whole
    /// dictionary.
    /// </summary>
    private Dictionary<string, MatchSettings> _userMatchSettings = new Dictionary<string, MatchSettings>();

    public MatchSettings CurrentMatchSettings; //Will contain the settings for this instance of the game

    public string MatchSettingName = "Default"; //The name of the initial MatchSettings starting the game
    public string NonPersistentSettingName = "CUSTOM"; //Where the user's changes will be held

    public void AddUserMatchSettings(MatchSettings matchSettings)
    {
        // Dictionary.Add throws ArgumentException if a preset with this name is already stored;
        // OverwriteUserMatchSettings is the way to replace one.
        _userMatchSettings.Add(matchSettings.Name, matchSettings);
    }

    public void StoreNonPersistentSettings(MatchSettings matchSettings)
    {
        // This renames the caller's own instance, so after the call it carries the CUSTOM name;
        // the single CUSTOM entry is then replaced or added.
        matchSettings.Name = NonPersistentSettingName;
        if (_userMatchSettings.ContainsKey(matchSettings.Name))
        {
            _userMatchSettings[matchSettings.Name] = matchSettings;
        }
        else
        {
            _userMatchSettings.Add(matchSettings.Name, matchSettings);
        }
    }

    public void OverwriteUserMatchSettings(MatchSettings matchSettings)
    {
        // This only replaces an existing entry, and a name that is not already stored is ignored
        // without any message.
        if (_userMatchSettings.ContainsKey(matchSettings.Name))
        {
            _userMatchSettings[matchSettings.Name] = matchSettings;
        }
    }

    public void SaveUserMatchSettings()
    {
        //Don't save CUSTOM matchsettings to file, only build and save at runtime
        bool containsCustom = _userMatchSettings.ContainsKey(NonPersistentSettingName);
        // hold keeps the removed entry so the in-memory CUSTOM settings survive the write and can
        // be added back afterwards.
        MatchSettings hold = null;

        if (containsCustom)
        {
            hold = _userMatchSettings[NonPersistentSettingName];
            _userMatchSettings.Remove(NonPersistentSettingName);
        }

        // The result only decides which message is logged; even on failure the CUSTOM entry is
        // still put back below.
        SaveResult result = Environment.LoadSave.Save(_userMatchSettings, UserMatchSettingsPath);
        if (result == SaveResult.Successful)
            Debug.Log(string.Format("Successfuly saved the User's match settings to {0}", UserMatchSettingsPath));
        else
            Debug.Log(string.Format("Failed to save the User's match settings to {0}", UserMatchSettingsPath));

        if (containsCustom)
        {
            _userMatchSettings.Add(NonPersistentSettingName, hold);
        }

    }

    //Simplify read only access to data
    #region SimplifyReadableAccess
    public NetworkSettings NetworkSettings
    {
        get
        {
            return _configData.NetworkSettings;
        }
    }
    public MovementSettings MovementSettings
    {
        get
        {
            return _configData.MovementSettings;
        }
    }
    public JumpSettings JumpSettings
    {
        get
        {
            return _configData.JumpSettings;
        }
    }
    public MeleeSettings MeleeSettings
    {
        get
        {
            return _configData.MeleeSettings;
        }
    }
    public RangedSettings RangedSettings
    {
        get
        {
            return _configData.RangedSettings;
        }
    }
    public GameplaySettings GamePlaySettings
    {
        get
        {
            return _configData.GamePlaySettings;
        }
    }
    public CameraSettings CameraSettings
    {
        get
        {
            return _configData.CameraSettings;
        }
    }
    #endregion
    /// <summary>
    /// Resources.Load takes a path relative to a Resources folder, without the file extension.
    /// Passing isEncrypted as true throws NotSupportedException. If the parse fails, _configData
    /// keeps whatever it held before and an error is logged.
    /// </summary>
    private void loadFromTextAsset(string resourcePath, bool isEncrypted = false)
    {
        //Load the text asset from Unity
        TextAsset fromFile = Resources.Load<TextAsset>(resourcePath);
        string configString = fromFile.text;

        if (isEncrypted)
        {
            throw new System.NotSupportedException("Encrypted config data is not supported");
        }
        else
        {
            //From JSON string load the data
            ConfigData data;
            if (LocalLoadSave.DeserializeJson<ConfigData>(configString, out data))
            {
                _configData = data;
                // PostLoad has to run before any Get lookup, because the dictionaries stay empty
                // until it fills them from the deserialized arrays.
                _configData.PostLoad();
            }
            else
            {
                Debug.LogError("Failed to load config data at given resource path");
            }
        }
    }

    private void loadUserMatchSettings()
    {
        // The reset comes first so that when no LoadSave exists the dictionary is empty rather
        // than holding earlier entries.
        _userMatchSettings = new Dictionary<string, MatchSettings>();

        if (Environment.LoadSave != null)
        {
            // The callee must assign an out argument, so the dictionary can be replaced even when
            // the load fails; that is why the failure branch creates a fresh one.
            LoadResult result = Environment.LoadSave.Load<Dictionary<string, MatchSettings>>(out _userMatchSettings, UserMatchSettingsPath);
            if (result == LoadResult.Successful)
            {
                Debug.Log("Loaded User's MatchSettings");
            }
            else
            {
                Debug.LogWarning("Failed to load User's MatchSettings");
                _userMatchSettings = new Dictionary<string, MatchSettings>();
            }
        }
        else
        {
            Debug.LogWarning("No LoadSave interface for current platform");
        }
    }

    public override void OnSingletonCreate()
    {
        base.OnSingletonCreate();
    }

    /// <summary>
    /// The order matters: user presets must be loaded before copyDefaultMatchSettings runs, because
    /// GetMatchSettings falls back to them when MatchSettingName is not a config preset.
    /// </summary>
    public void Load()
    {
        loadFromTextAsset(ConfigFileResourcePath, false);
        loadUserMatchSettings();

        //Copy the defaults to the initial MatchSettings
        copyDefaultMatchSettings();
    }

    /// <summary>
    /// This goes through Config.Instance rather than this. If the name matches neither dictionary,
    /// GetMatchSettings returns a new MatchSettings and that object is the one copied.
    /// </summary>
    private void copyDefaultMatchSettings()
    {
        // A copy, so edits to CurrentMatchSettings leave the stored preset as it is.
        CurrentMatchSettings = Config.Instance.GetMatchSettings(MatchSettingName).Copy();
    }

    public override string ToString()
    {
        return string.Format("{0} Config Version {1}", _configData.TitleName, _configData.Version);
    }


    /// <summary>
    /// For an unknown handle this logs a warning and returns null, so callers must check the
    /// result.
    /// </summary>
    public RuleDefinition GetRuleDefinition(string handle)
    {
        if (_configData.RuleDefinitions.ContainsKey(handle))
            return _configData.RuleDefinitions[handle];
        else
        {
            Debug.LogWarning(string.Format("No RuleDefinition exists for handle '{0}' returning null", handle));
            return null;
        }
    }

    /// <summary>
    /// Config presets take priority over user presets with the same name. An unknown handle gives a
    /// fresh default MatchSettings instead of null.
    /// </summary>
    public MatchSettings GetMatchSettings(string handle)
    {
        if (_configData.PresetMatchSettings.ContainsKey(handle))
            return _configData.PresetMatchSettings[handle];
        else if (_userMatchSettings.ContainsKey(handle))
            return _userMatchSettings[handle];
        else
        {
            Debug.LogWarning(string.Format("No custom user MatchSettings exists for handle '{0}'. Returning default constructor result", handle));
            return new MatchSettings();
        }
    }

    public string[] GetPresetMatchNames()
    {
        // The returned arrays are copies of the key sets in dictionary enumeration order, so
        // changing them does not change the stored presets.
        string[] configNames = new string[_configData.PresetMatchSettings.Count];
        _configData.PresetMatchSettings.Keys.CopyTo(configNames, 0);

        return configNames;
    }

    public string[] GetUserMatchNames()
    {
        // This includes the CUSTOM name once StoreNonPersistentSettings has added that entry.
        string[] userNames = new string[_userMatchSettings.Count];
        _userMatchSettings.Keys.CopyTo(userNames, 0);

        return userNames;
    }

    public string[] GetRuleChangeHandles()
    {
        string[] handles = new string[_configData.RuleDefinitions.Count];
        _configData.RuleDefinitions.Keys.CopyTo(handles, 0);

        return handles;
    }


    /// <summary>
    /// For a handle that is not in LevelDefinitions this logs a warning and returns null.
    /// </summary>
    public LevelDefinition GetLevelDefinition(string handle)
    {
        if (_configData.LevelDefinitions.ContainsKey(handle))
            return _configData.LevelDefinitions[handle];
        else
        {
            Debug.LogWarning(string.Format("No Preset MatchSettings exists for handle '{0}' returning new MatchSettings", handle));
            return null;
        }
    }
    /// <summary>
    /// For a handle that is not in CharacterDefinitions this logs a warning and returns null.
    /// </summary>
    public CharacterDefinition GetCharacterDefinition(string handle)
    {
        if (_configData.CharacterDefinitions.ContainsKey(handle))
            return _configData.CharacterDefinitions[handle];
        else
        {
            Debug.LogWarning(string.Format("No Preset MatchSettings exists for handle '{0}' returning new MatchSettings", handle));
            return null;
        }
    }

    public bool HasRulePresentation(string handle)
    {
        return _configData.RulePresentations.ContainsKey(handle);
    }

    /// <summary>
    /// This indexes the dictionary directly, so an unknown handle throws KeyNotFoundException;
    /// check with HasRulePresentation first.
    /// </summary>
    public RulePresentation GetRulePresentation(string handle)
    {
        return _configData.RulePresentations[handle];
    }

    /// <summary>
    /// A linear search over the configured list in which the first entry with a matching group
    /// wins. If none matches, an error is logged and Color.white is returned.
    /// </summary>
    public Color GetRuleCategoryColour(RuleColourCatagoryType ruleColourGroup)
    {
        foreach (RuleCategoryColour rcc in _configData.RuleColourCategories)
        {
            if (rcc.RuleColorGroup == ruleColourGroup)
            {
                return rcc.RuleColour;
            }
        }
        Debug.LogError("rule colour group " + ruleColourGroup + " not defined");
        return Color.white;
    }

    /// <summary>
    /// These properties return the config's own arrays, so any change a caller makes to an element
    /// also changes the loaded config.
    /// </summary>
    public string[] AvailableCharacterHandles
    {
        get
        {
            return _configData.AvailableCharacters;
        }
    }
    public string[] AvailableGameTypes
    {
        get
        {
            return _configData.AvailableGameTypes;
        }
    }
    public string[] AvailableLevelHandles
    {
        get
        {
            return _configData.AvailableLevels;
        }
    }
}
