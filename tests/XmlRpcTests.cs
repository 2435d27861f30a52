/*
 * Checks the XML-RPC support code without the form. Serialized files must round-trip, including
 * under another culture. Envelope files and daily transaction logs must read back item by item.
 * The client must report correctly against Stubs.HerdServer, a stopped port and a plain
 * HttpListener page. Tests that start a server stop it in finally, so the port is freed even when
 * an assertion fails.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Nwc.XmlRpc;
using Xunit;

/// <summary>
/// The XML-RPC layer the jobs rest on: ObjectSerializer's and Prevayler's file formats, and how
/// the client reports a fault, a refused connection and a server that is not the herd server.
/// </summary>
public class XmlRpcTests
{
	/// <summary>
	/// One public field for each value type the round trip covers.
	/// </summary>
	public class Sample
	{
		public string name;
		public double weight;
		public DateTime when;
		public byte[] raw;
		public ArrayList ids;
		public int count;
		public bool dry;
	}

	[Fact]
	public void ObjectSerializerFilesRoundTripInAnyCulture()
	{
		CultureInfo saved = Thread.CurrentThread.CurrentCulture;
		// es-ES writes decimals with a comma, so culture-dependent number or date formatting would
		// break the round trip of 31.25 or the timestamp.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
		try
		{
			string dir = Loopback.TempDir();
			Sample s = new Sample();
			s.name = "Vaca <1> & \u00f1";
			s.weight = 31.25;
			s.when = new DateTime(2026, 12, 14, 5, 6, 7);
			s.raw = new byte[] { 0, 1, 255 };
			// Mixes an empty string, a plain string and an empty nested list to check that list
			// items keep their kinds and count.
			s.ids = new ArrayList(new object[] { "", "101", new ArrayList() });
			s.count = -3;
			s.dry = true;
			string single = Path.Combine(dir, "Demo.xml");
			ObjectSerializer.xmlSerializePublicFields(s, new FileInfo(single));
			Sample back = new Sample();
			ObjectSerializer.xmlDeserializePublicFields(back, single);
			Assert.Equal(s.name, back.name);
			Assert.Equal(31.25, back.weight);
			Assert.Equal(s.when, back.when);
			Assert.Equal(s.raw, back.raw);
			Assert.Equal(3, back.ids.Count);
			Assert.Equal("101", back.ids[1]);
			Assert.Equal(-3, back.count);
			Assert.True(back.dry);
			// The untyped overload returns the fields as a Hashtable that also holds ObjectType,
			// the serialized type's full name.
			Assert.Equal(typeof(Sample).ToString(), ObjectSerializer.xmlDeserializePublicFields(single)["ObjectType"]);

			// envelope file: a bare first item, then one item per append
			string list = Path.Combine(dir, "LIST.XML");
			Hashtable first = new Hashtable();
			first["cows"] = new ArrayList(new object[] { 101, 102 });
			// The first call writes a bare item and each append adds one more; deserializing
			// returns all three in order, an empty list included.
			ObjectSerializer.xmlEnvelopeSerialize(first, list);
			ObjectSerializer.xmlEnvelopeAppend(new ArrayList(new object[] { 101 }), list);
			ObjectSerializer.xmlEnvelopeAppend(new ArrayList(), list);
			ArrayList all = (ArrayList)ObjectSerializer.xmlEnvelopeDeserialize(list);
			Assert.Equal(3, all.Count);
			Assert.Equal(102, ((ArrayList)((Hashtable)all[0])["cows"])[1]);
			Assert.Equal(101, ((ArrayList)all[1])[0]);
			Assert.Empty((ArrayList)all[2]);
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = saved;
		}
	}

	[Fact]
	public void PrevaylerDailyLogReadsBackEachTransaction()
	{
		string log = Path.Combine(Loopback.TempDir(), "12-14-26.TXT");
		Hashtable vet = new Hashtable();
		vet["ObjectType"] = "VetEvent";
		vet["CowId"] = 101;
		vet["remark"] = "a<b & c";
		Hashtable pen = new Hashtable();
		Hashtable record = new Hashtable();
		record["cowID"] = 102;
		record["enteredTimestamp"] = new DateTime(2026, 12, 14, 8, 30, 0);
		pen["ObjectType"] = "PenRecord";
		pen["headers"] = record;
		// Each append adds one transaction; the remark's markup characters and the nested
		// timestamp must read back unchanged.
		Prevayler.Transaction.xmlEnvelopeAppend(vet, log);
		Prevayler.Transaction.xmlEnvelopeAppend(pen, log);
		ArrayList back = Prevayler.Transaction.dePersistXmlFile(log);
		Assert.Equal(2, back.Count);
		Assert.Equal("a<b & c", ((Hashtable)back[0])["remark"]);
		Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 0), ((Hashtable)((Hashtable)back[1])["headers"])["enteredTimestamp"]);
	}

	[Fact]
	public void FaultComesBackAsResponse()
	{
		int port;
		Stubs.HerdServer server = Loopback.StartServer(Loopback.TempDir(), out port); // holds no herd
		try
		{
			XmlRpcRequest request = new XmlRpcRequest();
			request.MethodName = "dc305.getPocketTesterCows";
			// Sent with a single empty Hashtable as the only parameter, to a server whose data
			// folder holds no herd.
			XmlRpcResponse response = request.Send("http://127.0.0.1:" + port + "/RPC2", new ArrayList(new object[] { new Hashtable() }));
			Assert.True(response.IsFault);
			Assert.Equal(99, response.FaultCode);
		}
		finally
		{
			server.Stop();
		}
	}

	/// <summary>CowCard's "Pings DC305" line: the server, nothing (WebException), another HTTP server (-32100).</summary>
	[Fact]
	public void PingsDC305TellsTheServerFromOtherAnswers()
	{
		// SeesDC305 reads this private static address, so setting it points the check at the local
		// port.
		FieldInfo address = typeof(CowCardAxim.TestNetworkForm).GetField("serverAddress", BindingFlags.Static | BindingFlags.NonPublic);
		int port;
		Stubs.HerdServer server = Loopback.StartServer(Loopback.TempDir(), out port);
		address.SetValue(null, "127.0.0.1:" + port);
		try
		{
			Assert.Equal("True", new CowCardAxim.SeesDC305().testIt());
		}
		finally
		{
			server.Stop();
		}
		// With the server stopped, nothing listens on the port, so the check gives "False".
		Assert.Equal("False", new CowCardAxim.SeesDC305().testIt());

		HttpListener other = new HttpListener();
		other.Prefixes.Add("http://127.0.0.1:" + port + "/");
		other.Start();
		// Answers exactly one request with an HTML page, enough for a single testIt call.
		Thread web = new Thread(delegate () {
			HttpListenerContext ctx = other.GetContext();
			byte[] page = System.Text.Encoding.ASCII.GetBytes("<html><body>router</body></html>");
			ctx.Response.OutputStream.Write(page, 0, page.Length);
			ctx.Response.Close();
		});
		web.IsBackground = true;
		web.Start();
		try
		{
			Assert.Equal("False - Not DC305!", new CowCardAxim.SeesDC305().testIt());
		}
		finally
		{
			other.Close();
		}
	}
}
