/*
 * Unit tests that parse the request text Procedures builds with JsonConvert.Import, check that
 * IndentJSONString keeps string literals intact, and check Connection's retries through a subclass
 * whose PerformRequest fails a set number of times. The assembly attribute runs all tests one at a
 * time, so static state such as Connection.LogTextBox and the request id counter is never shared
 * by parallel tests.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using RENMENO.WebBox.RPC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProceduresTests
{
	static JsonObject Parse(string request, string proc)
	{
		JsonObject json = (JsonObject)JsonConvert.Import(request);
		Assert.Equal("1.0", json["version"]);
		Assert.Equal(proc, json["proc"]);
		Assert.Equal("JSON", json["format"]);
		Assert.NotNull(json["id"]);
		return json;
	}

	[Fact]
	public void RequestsFollowTheWireFormat()
	{
		Assert.Null(Parse(Procedures.GetPlantOverview(), "GetPlantOverview")["params"]);
		Assert.Null(Parse(Procedures.GetDevices(), "GetDevices")["params"]);
		// A key with quotes checks that Quote escapes them and that they read back unchanged.
		JsonObject channels = Parse(Procedures.GetProcessDataChannels("SN:\"1\""), "GetProcessDataChannels");
		Assert.Equal("SN:\"1\"", ((JsonObject)channels["params"])["device"]);
	}

	[Fact]
	public void GetProcessDataLeavesChannelsOutForAll()
	{
		// "K1," splits to {"K1", ""}; the empty item is skipped, so K1 gets no channels member,
		// while "K2,a,b" yields ["a","b"].
		JsonObject json = Parse(Procedures.GetProcessData(new string[] { "K1,", "K2,a,b" }), "GetProcessData");
		JsonArray devices = (JsonArray)((JsonObject)json["params"])["devices"];
		Assert.Equal(2, devices.Length);
		Assert.Equal("K1", ((JsonObject)devices[0])["key"]);
		Assert.Null(((JsonObject)devices[0])["channels"]);
		JsonArray channels = (JsonArray)((JsonObject)devices[1])["channels"];
		Assert.Equal(new object[] { "a", "b" }, new object[] { channels[0], channels[1] });
		Assert.Equal(2, channels.Length);
	}

	[Fact]
	public void IndentKeepsStringLiterals()
	{
		// The literal holds a brace, a comma and an escaped quote that must not change
		// indentation; the space in [1, 2] is dropped.
		string json = "{\"a\":{\"b\":\"x{,\\\"y\"},\"c\":[1, 2]}";
		string indented = Procedures.IndentJSONString(json);
		Assert.Equal("{\n\t\"a\":{\n\t\t\"b\":\"x{,\\\"y\"\n\t},\n\t\"c\":[\n\t\t1,\n\t\t2\n\t]\n}", indented);
		Assert.Equal("x{,\"y", ((JsonObject)((JsonObject)JsonConvert.Import(indented))["a"])["b"]);
	}

	class FailingConnection : Connection
	{
		public int Sends, Failures;
		/// <summary>
		/// Throws a WebException on each of the first Failures sends, then answers with a fixed
		/// reply.
		/// </summary>
		protected override string PerformRequest(string request)
		{
			if (++Sends <= Failures) throw new WebException("unreachable");
			return "{\"result\":1}";
		}
	}

	[Fact]
	public void RequestRetriesWebExceptions()
	{
		FailingConnection once = new FailingConnection { Failures = 1 };
		Task<string> reply = Task.Run(() => once.Request(Procedures.GetDevices()));
		// The send runs on a task with a 10 s limit, so a stalled retry fails the test instead of
		// blocking it.
		Assert.True(reply.Wait(10000), "re-sent after a reply");
		Assert.Equal("{\"result\":1}", reply.Result);
		Assert.Equal(2, once.Sends);
		FailingConnection always = new FailingConnection { Failures = 10 };
		// With ten failures, Request stops after three sends and returns "{}".
		Assert.Equal("{}", always.Request(Procedures.GetDevices()));
		Assert.Equal(3, always.Sends);
	}
}
