using System;
using System.Text;

namespace RENMENO.WebBox.RPC
{
	/// <summary>
	/// Summary description for Procedures.
	/// Builds the JSON request text of each RPC procedure of the WebBox.
	/// </summary>
	public class Procedures
	{
		private static int _id = 0;

		/// <summary>
		/// Quotes a text as a JSON string literal.
		/// </summary>
		protected static string Quote(string text)
		{
			return String.Format("\"{0}\"", text.Replace("\\", "\\\\").Replace("\"", "\\\""));
		}

		/// <summary>
		/// The request object; parameters is the JSON of "params", or null when the procedure
		/// takes none. Every request gets a new id.
		/// </summary>
		protected static string Request(string proc, string parameters)
		{
			StringBuilder request = new StringBuilder();
			request.AppendFormat("{{\"version\":\"1.0\",\"proc\":{0},\"id\":\"{1}\",\"format\":\"JSON\"",
				Quote(proc), ++_id);
			if (parameters != null) request.AppendFormat(",\"params\":{0}", parameters);
			request.Append("}");
			return request.ToString();
		}

		public static string GetPlantOverview()
		{
			return Request("GetPlantOverview", null);
		}

		public static string GetDevices()
		{
			return Request("GetDevices", null);
		}

		public static string GetProcessDataChannels(string deviceKey)
		{
			return Request("GetProcessDataChannels", String.Format("{{\"device\":{0}}}", Quote(deviceKey)));
		}

		/// <summary>
		/// Each element is "KEY,ch1,ch2" for the named channels or "KEY," for all channels, whose
		/// request leaves "channels" out.
		/// </summary>
		public static string GetProcessData(string[] devices)
		{
			StringBuilder parameters = new StringBuilder("{\"devices\":[");
			for (int i = 0; i < devices.Length; i++)
			{
				string[] items = devices[i].Split(',');
				if (i > 0) parameters.Append(",");
				parameters.AppendFormat("{{\"key\":{0}", Quote(items[0]));
				StringBuilder channels = new StringBuilder();
				for (int j = 1; j < items.Length; j++)
				{
					if (items[j] == String.Empty) continue;
					if (channels.Length > 0) channels.Append(",");
					channels.Append(Quote(items[j]));
				}
				if (channels.Length > 0) parameters.AppendFormat(",\"channels\":[{0}]", channels);
				parameters.Append("}");
			}
			parameters.Append("]}");
			return Request("GetProcessData", parameters.ToString());
		}

		/// <summary>
		/// Lays JSON out one member or element a line, indented by a tab per depth. Text inside
		/// string literals stays as it is; whitespace outside them is replaced.
		/// </summary>
		public static string IndentJSONString(string json)
		{
			StringBuilder result = new StringBuilder();
			int depth = 0;
			bool inString = false;
			for (int i = 0; i < json.Length; i++)
			{
				char c = json[i];
				if (inString)
				{
					result.Append(c);
					if (c == '\\' && i + 1 < json.Length) result.Append(json[++i]);
					else if (c == '"') inString = false;
					continue;
				}
				switch (c)
				{
					case '"':
						inString = true;
						result.Append(c);
						break;
					case '{':
					case '[':
						result.Append(c);
						result.Append('\n').Append('\t', ++depth);
						break;
					case '}':
					case ']':
						result.Append('\n').Append('\t', Math.Max(--depth, 0));
						result.Append(c);
						break;
					case ',':
						result.Append(c);
						result.Append('\n').Append('\t', depth);
						break;
					case ' ':
					case '\t':
					case '\r':
					case '\n':
						break;
					default:
						result.Append(c);
						break;
				}
			}
			return result.ToString();
		}
	}
}
