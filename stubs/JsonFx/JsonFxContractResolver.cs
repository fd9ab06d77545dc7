// JSON library replacement handing on to Newtonsoft.Json: which members are read and written, and the shared settings.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Pathfinding.Serialization.JsonFx;

namespace JsonFx.Json
{
	/// <summary>
	/// Members of a class or struct: public fields and public properties with a public getter
	/// and setter, plus non-public fields and properties marked [JsonMember]; [JsonIgnore]
	/// members, static, read-only and get-only ones are left out. Engine value types (Vector3,
	/// Color, Quaternion...) are written as their public fields only ({x,y,z}, {r,g,b,a}), never
	/// their computed properties. Enums are written by name; a member's existing collection is
	/// replaced, not appended to, when read.
	/// </summary>
	internal class JsonFxContractResolver : DefaultContractResolver
	{
		private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new JsonFxContractResolver(),
			Converters = { new StringEnumConverter() },
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
		};

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			List<MemberInfo> members = new List<MemberInfo>();
			bool engineValue = objectType.IsValueType && objectType.Namespace == "UnityEngine";
			for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
			{
				List<MemberInfo> declared = new List<MemberInfo>();
				foreach (FieldInfo field in type.GetFields(Declared))
				{
					if (field.IsInitOnly || field.IsLiteral)
					{
						continue;
					}
					if (field.IsPublic ? !IsIgnored(field) : (!engineValue && IsMember(field)))
					{
						declared.Add(field);
					}
				}
				if (!engineValue)
				{
					foreach (PropertyInfo property in type.GetProperties(Declared))
					{
						if (property.GetIndexParameters().Length > 0 || property.GetMethod == null || property.SetMethod == null)
						{
							continue;
						}
						bool isPublic = property.GetMethod.IsPublic && property.SetMethod.IsPublic;
						if (isPublic ? !IsIgnored(property) : IsMember(property))
						{
							declared.Add(property);
						}
					}
				}
				members.InsertRange(0, declared);
			}
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			property.Readable = true;
			property.Writable = true;
			return property;
		}

		private static bool IsMember(MemberInfo member)
		{
			return member.IsDefined(typeof(JsonMemberAttribute), true) && !IsIgnored(member);
		}

		private static bool IsIgnored(MemberInfo member)
		{
			return member.IsDefined(typeof(Pathfinding.Serialization.JsonFx.JsonIgnoreAttribute), true);
		}
	}
}
