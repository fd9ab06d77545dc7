// JSON library replacement handing on to Newtonsoft.Json: reads a JSON string into an object.
using Newtonsoft.Json;

namespace JsonFx.Json
{
	/// <summary>
	/// Members missing from the JSON keep the values the type's constructor gave them; unknown
	/// names are skipped. Malformed JSON throws Newtonsoft.Json.JsonException.
	/// </summary>
	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value, JsonFxContractResolver.Settings);
		}
	}
}
