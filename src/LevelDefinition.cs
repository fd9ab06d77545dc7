using System;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Fields are protected so subclasses can set them. Only Handle has a public setter.
/// </summary>
[Serializable]
public class LevelDefinition
{
    /// <summary>
    /// Key in LevelDefinitions. A duplicate fails the config load.
    /// </summary>
    [JsonMember]
    [SerializeField]
    protected string _handle; //Unique handle to this level definition

    [JsonMember]
    [SerializeField]
    protected string _levelName; //The formal name of the level for UI

    [JsonMember]
    [SerializeField]
    protected int _recommendedPlayers;

    [JsonMember]
    [SerializeField]
    protected string _levelSceneHandle; //The Level Scene's name. This is the scene that will be loaded for this level
    [JsonMember]
    [SerializeField]
    protected string _levelSpriteHandle; //The Sprite for this level. Used before loading.
    [JsonMember]
    [SerializeField]
    protected string _levelMusicHandle; //The music for this level. When in the scene will poll for this piece

    public string Handle
    {
        get
        {
            return _handle;
        }
        set
        {
            _handle = value;
        }
    }
    public string LevelName
    {
        get
        {
            return _levelName;
        }
    }
    public string LevelSceneHandle
    {
        get
        {
            return _levelSceneHandle;
        }
    }
    public string LevelSpriteHandle
    {
        get
        {
            return _levelSpriteHandle;
        }
    }
    public string LevelMusicHandle
    {
        get
        {
            return _levelMusicHandle;
        }
    }
    /// <summary>
    /// Read straight from config with no range check, so zero or negative values pass through.
    /// </summary>
    public int RecommendedPlayers
    {
        get
        {
            return _recommendedPlayers;
        }
    }
}
