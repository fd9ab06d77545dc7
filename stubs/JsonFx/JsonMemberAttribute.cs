// JSON library replacement handing on to Newtonsoft.Json: marks a non-public field or property to be read and written.
using System;

namespace Pathfinding.Serialization.JsonFx
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonMemberAttribute : Attribute
	{
	}
}
