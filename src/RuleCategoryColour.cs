/*
 * Pairs a rule colour group with its colour, for lookup by Config.GetRuleCategoryColour.
 */
using System;
using UnityEngine;

[Serializable]
public class RuleCategoryColour
{
    public RuleColourCatagoryType RuleColorGroup;

    public Color RuleColour;
}
