// Engine stand-in (UnityEngine replacement for running the game on .NET): editor and serialisation attributes.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
			componentMenu = menuName;
		}

		public string componentMenu { get; private set; }
	}

	// Base of inspector drawing attributes (the game derives its own).
	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public abstract class PropertyAttribute : Attribute
	{
	}
}
