/*
 * Read-only character record that JsonFx and Unity serialization fill through its private fields;
 * callers only get at the values through getter properties.
 */
using System;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

[Serializable]
public class CharacterDefinition
{
    [JsonMember]
    [SerializeField]
    private string _handle;

    [JsonMember]
    [SerializeField]
    private string _characterName;

    [JsonMember]
    [SerializeField]
    private string _characterBoxAttribute;

    [SerializeField]
    [JsonMember]
    private Color _colour;

    /// <summary>
    /// ConfigData.PostLoad uses Handle as the key in CharacterDefinitions, so two definitions with
    /// the same handle make Dictionary.Add throw.
    /// </summary>
    public string Handle
    {
        get
        {
            return _handle;
        }
    }
    public string CharacterName
    {
        get
        {
            return _characterName;
        }

    }
    public string BoxAttribute
    {
        get
        {
            return _characterBoxAttribute;
        }
    }

    public Color Colour
    {
        get
        {
            return _colour;
        }
    }
}
