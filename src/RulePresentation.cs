/*
 * Text offset, colour and character size for a rule, stored by ConfigData.PostLoad under Handle
 * and returned by Config.GetRulePresentation.
 */
using System;
using UnityEngine;

[Serializable]
public class RulePresentation
{
    public string Handle;

    public Vector3 TextOffset;

    public Color TextColour;
    public float TextCharacterSize = 0.25f;
}
