/*
 * Describes one rule change: display text, icon and sound handles, category, flags and colour
 * group, plus an Apply that each subclass defines to change game state. Subclass constructors
 * usually set these properties; InitialiseFrom copies all of them from a RuleDefinition and
 * overwrites what a constructor set.
 */
using UnityEngine;

public abstract class BaseRuleChange {
	public string Handle { get; protected set; }
	public string Name { get; protected set; }
	public string Description { get; protected set; }
	public string IconHandle { get; protected set; }
	public string SoundEventName { get; protected set; }

	public RuleCatagory RuleType { get; protected set; }
	public RuleFlags RuleFlags { get; protected set; }
	public RuleColourCatagoryType RuleColourGroup { get; protected set; }

	/// <summary>
	/// Null unless a subclass that holds a number overrides it.
	/// </summary>
	public virtual string ValueString( ) {
		return null;
	}

	public abstract void Apply();

	public void InitialiseFrom( RuleDefinition definition ) {
		this.Handle = definition.Handle;
		this.Name = definition.Name;
		this.Description = definition.Description;
		this.IconHandle = definition.IconHandle;
		this.SoundEventName = definition.SoundEventName;
		this.RuleType = definition.RuleType;
		this.RuleFlags = definition.RuleFlags;
		this.RuleColourGroup = definition.RuleColourType;
	}
}
