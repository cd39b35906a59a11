// Stand-in for MiniJSON, outside code that no package registry serves. It hands the parsing on
// to Newtonsoft.Json and gives MiniJSON's shapes: Dictionary<string, object>, List<object>,
// long, double, string, bool and null.
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalraLin.Common.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
			return ToPlain(JsonConvert.DeserializeObject<JToken>(json, settings));
		}

		private static object ToPlain(JToken token)
		{
			switch (token?.Type)
			{
				case JTokenType.Object:
					return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
				case JTokenType.Array:
					return token.Select(ToPlain).ToList();
				case JTokenType.Integer:
					return token.Value<long>();
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.String:
					return token.Value<string>();
				default:
					return null;
			}
		}
	}
}
