/*
 * Root object of the JSON config. JsonFx fills the public settings objects and the private arrays
 * marked JsonMember, while the lookup dictionaries are marked JsonIgnore. PostLoad moves each
 * array into its dictionary, keyed by name or handle, and then drops the arrays; PreSave rebuilds
 * the arrays from the dictionaries before writing. Config reads only the dictionaries and settings
 * objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

[Serializable]
public class ConfigData
{
    public string TitleName = "Unknown";
    public string Version = "0.0.1";

    public string[] AvailableLevels;
    public string[] AvailableCharacters;
    public string[] AvailableGameTypes;

    public NetworkSettings NetworkSettings = new NetworkSettings();
    public MovementSettings MovementSettings = new MovementSettings();
    public JumpSettings JumpSettings = new JumpSettings();
    public MeleeSettings MeleeSettings = new MeleeSettings();
    public RangedSettings RangedSettings = new RangedSettings();

    /// <summary>
    /// Filled only by PostLoad, so these are empty straight after deserialization.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, MatchSettings> PresetMatchSettings = new Dictionary<string, MatchSettings>();
    [JsonIgnore]
    public Dictionary<string, LevelDefinition> LevelDefinitions = new Dictionary<string, LevelDefinition>();
    [JsonIgnore]
    public Dictionary<string, CharacterDefinition> CharacterDefinitions = new Dictionary<string, CharacterDefinition>();
    [JsonIgnore]
    public Dictionary<string, RuleDefinition> RuleDefinitions = new Dictionary<string, RuleDefinition>();
    [JsonIgnore]
    public Dictionary<string, RulePresentation> RulePresentations = new Dictionary<string, RulePresentation>();

    public List<RuleCategoryColour> RuleColourCategories = new List<RuleCategoryColour>();

    public GameplaySettings GamePlaySettings = new GameplaySettings();
    public CameraSettings CameraSettings = new CameraSettings();

    /// <summary>
    /// Serialized forms of the dictionaries above, which are non-null only between deserialization
    /// and PostLoad, or after PreSave.
    /// </summary>
    [JsonMember]
    private MatchSettings[] _presetMatchSettings;
    [JsonMember]
    private LevelDefinition[] _levelDefinitions;
    [JsonMember]
    private CharacterDefinition[] _characterDefinitions;
    [JsonMember]
    private RuleDefinition[] _ruleDefinitions;
    [JsonMember]
    private RulePresentation[] _rulePresentations;

    /// <summary>
    /// Values are copied in dictionary enumeration order, and each array is sized exactly to its
    /// dictionary's count.
    /// </summary>
    public void PreSave()
    {
        _presetMatchSettings = new MatchSettings[PresetMatchSettings.Count];
        PresetMatchSettings.Values.CopyTo(_presetMatchSettings, 0);

        _levelDefinitions = new LevelDefinition[LevelDefinitions.Count];
        LevelDefinitions.Values.CopyTo(_levelDefinitions, 0);

        _characterDefinitions = new CharacterDefinition[CharacterDefinitions.Count];
        CharacterDefinitions.Values.CopyTo(_characterDefinitions, 0);

        _ruleDefinitions = new RuleDefinition[RuleDefinitions.Count];
        RuleDefinitions.Values.CopyTo(_ruleDefinitions, 0);

        _rulePresentations = new RulePresentation[RulePresentations.Count];
        RulePresentations.Values.CopyTo(_rulePresentations, 0);
    }
    /// <summary>
    /// Runs once per deserialized instance: a second call finds the arrays null, and a duplicate
    /// name or handle makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public void PostLoad()
    {
        foreach (MatchSettings ms in _presetMatchSettings)
            PresetMatchSettings.Add(ms.Name, ms);

        foreach (LevelDefinition ld in _levelDefinitions)
            LevelDefinitions.Add(ld.Handle, ld);

        foreach (CharacterDefinition cd in _characterDefinitions)
            CharacterDefinitions.Add(cd.Handle, cd);

        foreach (RuleDefinition rd in _ruleDefinitions)
            RuleDefinitions.Add(rd.Handle, rd);

        foreach (RulePresentation rp in _rulePresentations)
            RulePresentations.Add(rp.Handle, rp);

        // Clearing the arrays leaves the dictionaries as the only copy of the data, so PreSave
        // must run before this object is serialized again.
        _presetMatchSettings = null;
        _levelDefinitions = null;
        _characterDefinitions = null;
        _ruleDefinitions = null;
        _rulePresentations = null;
    }
}
