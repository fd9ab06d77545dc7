/*
 * Read-only rule record that JsonFx fills from JSON through private JsonMember fields.
 * ConfigData.PostLoad stores each instance in RuleDefinitions keyed by Handle, and Config looks
 * rules up by that handle.
 */
using UnityEngine;
using System;
using Pathfinding.Serialization.JsonFx;

[Serializable]
public class RuleDefinition
{
    [JsonMember]
    [SerializeField]
    private string _handle;

    [SerializeField]
    [JsonMember]
    private string _iconHandle;
    [JsonMember]
    [SerializeField]
    private string _soundEventName;
    [JsonMember]
    [SerializeField]
    private string _name;
    [JsonMember]
    [SerializeField]
    private string _description;
    [JsonMember]
    [SerializeField]
    private RuleCatagory _ruleCatagory;

    [JsonMember]
    [SerializeField]
    private RuleColourCatagoryType _ruleColourType;

    [SerializeField]
    [JsonMember]
    [BitMask]
    private RuleFlags _ruleFlags;

    /// <summary>
    /// Handle must be unique across rule definitions, because PostLoad adds each one to a
    /// dictionary keyed by it.
    /// </summary>
    public string Handle
    {
        get
        {
            return _handle;
        }
    }
    public string IconHandle
    {
        get
        {
            return _iconHandle;
        }
    }
    public string SoundEventName
    {
        get
        {
            return _soundEventName;
        }
    }
    public string Name
    {
        get
        {
            return _name;
        }
    }
    public string Description
    {
        get
        {
            return _description;
        }
    }
    public RuleCatagory RuleType
    {
        get
        {
            return _ruleCatagory;
        }
    }
    public RuleFlags RuleFlags
    {
        get
        {
            return _ruleFlags;
        }
    }

    /// <summary>
    /// Config.GetRuleCategoryColour matches this value against RuleCategoryColour.RuleColorGroup to
    /// find the rule's colour.
    /// </summary>
    public RuleColourCatagoryType RuleColourType
    {
        get
        {
            return _ruleColourType;
        }
    }

}
