// Stand-in for the WebBox plant data logger, a device that cannot be had here. It answers the
// four RPC procedures GetPlantOverview, GetDevices, GetProcessDataChannels and GetProcessData
// over HTTP (POST /rpc, form field RPC, UTF-8) and UDP (port 34268, UTF-16LE), computing each
// reply from the plant file (plant.json) and the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebBox
{
	public class Server
	{
		public const int UdpPort = 34268;

		/// <summary>
		/// Overview entries: meta, name, the channel summed over all devices, unit.
		/// </summary>
		private static readonly string[][] Overview = {
			new[] { "GriPwr", "GridPower", "Pac", "W" },
			new[] { "GriEgyTdy", "GridEnergyToday", "E-Today", "kWh" },
			new[] { "GriEgyTot", "GridEnergyTotal", "E-Total", "kWh" },
		};

		private readonly string _plantFile;
		private HttpListener _http;
		private Socket _udp;
		private volatile bool _running;

		public Server(string plantFile)
		{
			_plantFile = plantFile;
		}

		public static void Main(string[] args)
		{
			string http = args.Length > 0 ? args[0] : "127.0.0.1:8080";
			string udp = args.Length > 1 ? args[1] : "127.0.0.2";
			new Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plant.json")).Start(http, udp);
			Console.WriteLine("WebBox stand-in: HTTP http://{0}/rpc, UDP {1}:{2}", http, udp, UdpPort);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start(string httpAddress, string udpAddress)
		{
			_running = true;
			_http = new HttpListener();
			_http.Prefixes.Add(String.Format("http://{0}/", httpAddress));
			_http.Start();
			_udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// Set before Bind, so the client's socket on 0.0.0.0:34268 can be bound beside it.
			_udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			_udp.Bind(new IPEndPoint(IPAddress.Parse(udpAddress), UdpPort));
			new Thread(ServeHttp) { IsBackground = true }.Start();
			new Thread(ServeUdp) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			_running = false;
			_http.Close();
			_udp.Close();
		}

		private void ServeHttp()
		{
			while (_running)
			{
				try
				{
					HttpListenerContext context = _http.GetContext();
					string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					byte[] reply = Encoding.UTF8.GetBytes(Answer(HttpUtility.ParseQueryString(body)["RPC"]));
					context.Response.ContentType = "application/json; charset=utf-8";
					context.Response.ContentLength64 = reply.Length;
					context.Response.OutputStream.Write(reply, 0, reply.Length);
					context.Response.Close();
				}
				catch (Exception e)
				{
					if (_running) Console.Error.WriteLine(e.Message);
				}
			}
		}

		private void ServeUdp()
		{
			byte[] buffer = new byte[65536];
			while (_running)
			{
				try
				{
					EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
					int length = _udp.ReceiveFrom(buffer, ref sender);
					_udp.SendTo(Encoding.Unicode.GetBytes(Answer(Encoding.Unicode.GetString(buffer, 0, length))), sender);
				}
				catch (Exception e)
				{
					if (_running) Console.Error.WriteLine(e.Message);
				}
			}
		}

		/// <summary>
		/// The reply to one request: its proc and id echoed, and "result", or "error" for an unknown
		/// procedure or device key. The plant file is read anew for every request.
		/// </summary>
		public string Answer(string text)
		{
			JObject request = JObject.Parse(text);
			JArray devices = (JArray)JObject.Parse(File.ReadAllText(_plantFile))["devices"];
			JObject reply = new JObject(new JProperty("version", "1.0"), new JProperty("proc", request["proc"]),
				new JProperty("id", request["id"]), new JProperty("format", "JSON"));
			try
			{
				reply["result"] = Result((string)request["proc"], request["params"], devices);
			}
			catch (ArgumentException e)
			{
				reply["error"] = e.Message;
			}
			return reply.ToString(Formatting.None);
		}

		private static JObject Result(string proc, JToken parameters, JArray devices)
		{
			List<JObject> all = new List<JObject>();
			Collect(devices, all);
			switch (proc)
			{
				case "GetPlantOverview":
					JArray overview = new JArray();
					foreach (string[] o in Overview)
					{
						decimal sum = all.SelectMany(d => d["channels"]).Where(c => (string)c["meta"] == o[2])
							.Sum(c => (decimal)c["value"]);
						overview.Add(new JObject(new JProperty("meta", o[0]), new JProperty("name", o[1]),
							new JProperty("value", sum), new JProperty("unit", o[3])));
					}
					return new JObject(new JProperty("overview", overview));
				case "GetDevices":
					return new JObject(new JProperty("totalDevicesReturned", all.Count),
						new JProperty("devices", Tree(devices)));
				case "GetProcessDataChannels":
					JObject device = Find(all, (string)parameters["device"]);
					return new JObject(new JProperty((string)device["key"],
						new JArray(device["channels"].Select(c => c["meta"]))));
				case "GetProcessData":
					JArray result = new JArray();
					foreach (JToken wanted in parameters["devices"])
					{
						JArray names = wanted["channels"] as JArray;
						result.Add(new JObject(new JProperty("key", wanted["key"]), new JProperty("channels",
							new JArray(Find(all, (string)wanted["key"])["channels"]
								.Where(c => names == null || names.Any(n => (string)n == (string)c["meta"]))))));
					}
					return new JObject(new JProperty("totalDevicesReturned", result.Count),
						new JProperty("devices", result));
				default:
					throw new ArgumentException(String.Format("Unknown procedure {0}", proc));
			}
		}

		private static void Collect(JArray devices, List<JObject> all)
		{
			foreach (JObject device in devices)
			{
				all.Add(device);
				if (device["children"] is JArray) Collect((JArray)device["children"], all);
			}
		}

		private static JObject Find(List<JObject> all, string key)
		{
			JObject device = all.FirstOrDefault(d => (string)d["key"] == key);
			if (device == null) throw new ArgumentException(String.Format("Unknown device {0}", key));
			return device;
		}

		/// <summary>
		/// The device tree as GetDevices returns it: key, name and children, null where there are none.
		/// </summary>
		private static JArray Tree(JArray devices)
		{
			return new JArray(devices.Select(d => new JObject(new JProperty("key", d["key"]),
				new JProperty("name", d["name"]),
				new JProperty("children", d["children"] is JArray ? (JToken)Tree((JArray)d["children"]) : null))));
		}
	}
}
