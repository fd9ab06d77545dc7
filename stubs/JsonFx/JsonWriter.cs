// JSON library replacement handing on to Newtonsoft.Json: writes an object as a JSON string.
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, JsonFxContractResolver.Settings);
		}
	}
}
