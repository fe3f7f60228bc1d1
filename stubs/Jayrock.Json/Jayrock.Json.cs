// Stand-in for the Jayrock.Json library, which no registry here serves: only the members that
// the WebBox RPC client calls. Newtonsoft.Json does the parsing.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jayrock.Json
{
	public class JsonObject
	{
		internal readonly Dictionary<string, object> Members = new Dictionary<string, object>();

		/// <summary>
		/// The member's value, null for a missing key.
		/// </summary>
		public object this[string name]
		{
			get { object value; return Members.TryGetValue(name, out value) ? value : null; }
		}
	}

	public class JsonArray
	{
		internal readonly List<object> Elements = new List<object>();

		public int Length
		{
			get { return Elements.Count; }
		}

		public object this[int index]
		{
			get { return Elements[index]; }
		}
	}
}

namespace Jayrock.Json.Conversion
{
	public static class JsonConvert
	{
		/// <summary>
		/// Parses JSON text to JsonObject, JsonArray, string, number (decimal or long), bool or null.
		/// </summary>
		public static object Import(string text)
		{
			JsonTextReader reader = new JsonTextReader(new StringReader(text));
			reader.DateParseHandling = DateParseHandling.None;
			reader.FloatParseHandling = FloatParseHandling.Decimal;
			return Import(JToken.ReadFrom(reader));
		}

		private static object Import(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					JsonObject json = new JsonObject();
					foreach (JProperty property in ((JObject)token).Properties())
						json.Members[property.Name] = Import(property.Value);
					return json;
				case JTokenType.Array:
					JsonArray array = new JsonArray();
					foreach (JToken element in token) array.Elements.Add(Import(element));
					return array;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
