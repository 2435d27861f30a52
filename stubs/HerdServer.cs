// Stands in for the herd-management server on the office PC (XML-RPC at http://<server>:8080/RPC2,
// retried on :8081, plus the plain upload POST :8080/POST) and for the licence server
// (pdalicense.getLicense), which always refuses. Listens on 127.0.0.1 only, on the port and port+1.
//
//   mono stubs/bin/Debug/Stubs.exe --data <folder> [--port 8080]
//
// Data folder layout (plain files; everything the server answers comes from here):
//   herdcode.txt     the herd code of the herd it holds (first line). Absent or empty: a legacy herd
//                    (no herdcode member in getPocketTesterCows; turns are taken whatever their code).
//   cows.txt         the herd's cow list for PocketTester, one cow per line, '#' starts a comment:
//                      id  lactation  dry(0/1)  pen  milk  [ptflag  [eid:eid...|-]]
//                    No cows.txt: no herd loaded (getPocketTesterCows fault 99, enterMilkWeights fault 98).
//   updates.txt      the dc305.areThereUpdates bits (1 = newer licence, 2 = newer program); 0 when absent.
//   <name>           any file named by dc305.getFileDeflated (name matched without case, e.g. Demo.XML).
//   tables.xml       the dc305.getTables struct, an XML-RPC <struct> as Nwc's serializer writes it.
//   busy             marker: while it exists dc305.getTables answers false (busy).
//   turns/           written: each turn delivered by dc305.enterMilkWeights, as turn-NNNN.xml (the
//                    struct it was sent, an XML-RPC <struct> readable by ObjectSerializer).
//   posted/          written: each POST /POST body, under the file name of its fileName header.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Nwc.XmlRpc;

namespace Stubs
{
	public class HerdServer
	{
		/// <summary>The server's own build date, sent as buildDate (clients need 2004-10-11 or later).</summary>
		static readonly DateTime BUILD_DATE = new DateTime(2009, 11, 6, 21, 18, 0);

		string dataDir;
		int port;
		HttpListener[] listeners;
		object fileLock = new object();

		public HerdServer(string dataDir, int port)
		{
			this.dataDir = Path.GetFullPath(dataDir);
			this.port = port;
		}

		public void Start()
		{
			Directory.CreateDirectory(dataDir);
			HttpListener first = listen(port);
			try
			{
				listeners = new HttpListener[] { first, listen(port + 1) };
			}
			catch (Exception)
			{
				first.Close();
				throw;
			}
		}

		public void Stop()
		{
			if (listeners == null) return;
			foreach (HttpListener l in listeners)
			{
				try { l.Stop(); l.Close(); }
				catch (Exception) { }
			}
			listeners = null;
		}

		public static void Main(string[] args)
		{
			string data = null;
			int port = 8080;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--data") data = args[i + 1];
				else if (args[i] == "--port") port = int.Parse(args[i + 1]);
			}
			if (data == null)
			{
				Console.Error.WriteLine("usage: Stubs.exe --data <folder> [--port 8080]");
				Environment.Exit(2);
			}
			HerdServer server = new HerdServer(data, port);
			server.Start();
			Console.WriteLine("Herd server stand-in on http://127.0.0.1:" + port + "/RPC2 and :" + (port + 1) + ", data " + server.dataDir);
			Thread.Sleep(Timeout.Infinite);
		}

		HttpListener listen(int p)
		{
			HttpListener l = new HttpListener();
			l.Prefixes.Add("http://127.0.0.1:" + p + "/");
			l.Start();
			Thread t = new Thread(delegate () {
				while (true)
				{
					HttpListenerContext ctx;
					try { ctx = l.GetContext(); }
					catch (Exception) { return; } // stopped
					ThreadPool.QueueUserWorkItem(delegate (object o) { handle((HttpListenerContext)o); }, ctx);
				}
			});
			t.IsBackground = true;
			t.Start();
			return l;
		}

		void handle(HttpListenerContext ctx)
		{
			try
			{
				if (ctx.Request.HttpMethod != "POST")
					reply(ctx, 404, "text/plain", Encoding.ASCII.GetBytes("Not found"));
				else if (ctx.Request.Url.AbsolutePath == "/POST")
					reply(ctx, 200, "text/plain", Encoding.ASCII.GetBytes(storePost(ctx.Request)));
				else
					rpc(ctx);
			}
			catch (Exception e)
			{
				try { reply(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); }
				catch (Exception) { }
			}
		}

		static void reply(HttpListenerContext ctx, int status, string type, byte[] body)
		{
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = type;
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.OutputStream.Close();
		}

		// ---- XML-RPC ----

		void rpc(HttpListenerContext ctx)
		{
			string method = null;
			ArrayList parameters = new ArrayList();
			XmlTextReader r = new XmlTextReader(ctx.Request.InputStream);
			r.XmlResolver = null;
			XmlRpcDeserializer deserializer = new XmlRpcDeserializer();
			bool inMethodName = false;
			while (r.Read())
			{
				deserializer.DeserializeNode(r);
				if (r.NodeType == XmlNodeType.Element) inMethodName = r.Name == "methodName";
				else if (r.NodeType == XmlNodeType.Text && inMethodName) method = r.Value.Trim();
				else if (r.NodeType == XmlNodeType.EndElement && r.Name == "param") parameters.Add(deserializer._value);
			}
			r.Close();

			if (method == "pdalicense.getLicense")
			{
				// the licence-server stand-in never grants a licence
				reply(ctx, 403, "text/plain", Encoding.ASCII.GetBytes("No licence is issued by this stand-in"));
				return;
			}
			XmlRpcResponse response;
			try
			{
				response = call(method, parameters);
			}
			catch (Exception e)
			{
				response = new XmlRpcResponse(-32500, method + ": " + e.Message);
			}
			reply(ctx, 200, "text/xml", methodResponse(response));
		}

		static byte[] methodResponse(XmlRpcResponse response)
		{
			MemoryStream m = new MemoryStream();
			XmlTextWriter w = new XmlTextWriter(m, new UTF8Encoding(false));
			XmlRpcSerializer serializer = new XmlRpcSerializer();
			w.WriteStartDocument();
			w.WriteStartElement("methodResponse");
			w.WriteStartElement(response.IsFault ? "fault" : "params");
			if (!response.IsFault) w.WriteStartElement("param");
			w.WriteStartElement("value");
			serializer.SerializeObject(w, response.Value);
			w.WriteEndElement();
			if (!response.IsFault) w.WriteEndElement();
			w.WriteEndElement();
			w.WriteEndElement();
			w.WriteEndDocument();
			w.Flush();
			return m.ToArray();
		}

		XmlRpcResponse call(string method, ArrayList p)
		{
			lock (fileLock)
			{
				switch (method)
				{
					case "dc305.isThere": return new XmlRpcResponse(true);
					case "dc305.getPocketTesterCows": return getPocketTesterCows();
					case "dc305.enterMilkWeights": return enterMilkWeights((Hashtable)p[0]);
					case "dc305.areThereUpdates": return new XmlRpcResponse(areThereUpdates());
					case "dc305.getFileDeflated": return getFileDeflated((string)p[0]);
					case "dc305.getTables": return getTables();
				}
			}
			return new XmlRpcResponse(-32601, "No such method: " + method);
		}

		string path(string name) { return Path.Combine(dataDir, name); }

		/// <summary>The herd code held, or null for a legacy herd.</summary>
		string herdcode()
		{
			if (!File.Exists(path("herdcode.txt"))) return null;
			string[] lines = File.ReadAllLines(path("herdcode.txt"));
			string code = lines.Length > 0 ? lines[0].Trim() : "";
			return code == "" ? null : code;
		}

		XmlRpcResponse getPocketTesterCows()
		{
			if (!File.Exists(path("cows.txt")))
				return new XmlRpcResponse(99, "PTCleaner does not have any herd data loaded");
			ArrayList rows = new ArrayList();
			bool wide = false, hasFlags = false;
			foreach (string line in File.ReadAllLines(path("cows.txt")))
			{
				string l = line;
				int hash = l.IndexOf('#');
				if (hash >= 0) l = l.Substring(0, hash);
				string[] f = l.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
				if (f.Length == 0) continue;
				if (f.Length < 5) throw new Exception("cows.txt: too few columns in '" + line + "'");
				rows.Add(f);
				if (uint.Parse(f[0]) > 0xFFFF) wide = true;
				if (f.Length > 5) hasFlags = true;
			}
			int n = rows.Count;
			byte[] cows = new byte[n * (wide ? 4 : 2)], lact = new byte[n], pens = new byte[n], milk = new byte[n], flags = new byte[n];
			MemoryStream eids = new MemoryStream();
			for (int i = 0; i < n; i++)
			{
				string[] f = (string[])rows[i];
				uint id = uint.Parse(f[0]);
				byte[] idBytes = BitConverter.GetBytes(id);
				Array.Copy(idBytes, 0, cows, i * (wide ? 4 : 2), wide ? 4 : 2);
				lact[i] = (byte)((byte.Parse(f[1]) & 127) | (f[2] == "1" ? 128 : 0));
				pens[i] = byte.Parse(f[3]);
				milk[i] = (byte)Math.Max(0, Math.Min(255, Math.Round(double.Parse(f[4], CultureInfo.InvariantCulture))));
				if (f.Length > 5) flags[i] = byte.Parse(f[5]);
				if (f.Length > 6 && f[6] != "-")
					foreach (string eid in f[6].Split(':'))
					{
						eids.Write(idBytes, 0, 4);
						eids.Write(BitConverter.GetBytes(long.Parse(eid)), 0, 8);
					}
			}
			Hashtable herd = new Hashtable();
			herd["buildDate"] = BUILD_DATE;
			string code = herdcode();
			if (code != null) herd["herdcode"] = code;
			herd["cows"] = cows;
			herd["lactation"] = lact;
			herd["pens"] = pens;
			herd["milk"] = milk;
			herd["eids"] = eids.ToArray();
			if (hasFlags) herd["ptflag"] = flags;
			return new XmlRpcResponse(herd);
		}

		XmlRpcResponse enterMilkWeights(Hashtable turn)
		{
			string code = herdcode();
			object sent = turn["herdcode"];
			if (!File.Exists(path("cows.txt")) || (sent != null && code != null && !sent.ToString().Equals(code)))
				return new XmlRpcResponse(98, "PTCleaner does not have the master list for this herd");
			string dir = path("turns");
			Directory.CreateDirectory(dir);
			int n = Directory.GetFiles(dir, "turn-*.xml").Length + 1;
			string file;
			while (File.Exists(file = Path.Combine(dir, "turn-" + n.ToString("0000") + ".xml"))) n++;
			XmlTextWriter w = new XmlTextWriter(new StreamWriter(file));
			try
			{
				w.Formatting = Formatting.Indented;
				w.Indentation = 2;
				new XmlRpcSerializer().SerializeObject(w, turn);
			}
			finally
			{
				w.Close();
			}
			ArrayList cows = turn["cows"] as ArrayList;
			return new XmlRpcResponse(cows == null ? 0 : cows.Count);
		}

		int areThereUpdates()
		{
			if (!File.Exists(path("updates.txt"))) return 0;
			return int.Parse(File.ReadAllText(path("updates.txt")).Trim());
		}

		XmlRpcResponse getFileDeflated(string name)
		{
			string found = null;
			foreach (string f in Directory.GetFiles(dataDir))
				if (string.Compare(Path.GetFileName(f), name, true, CultureInfo.InvariantCulture) == 0) found = f;
			if (found == null || name.IndexOfAny(new char[] { '/', '\\' }) >= 0)
				return new XmlRpcResponse(97, "No such file: " + name);
			byte[] content = File.ReadAllBytes(found);
			MemoryStream m = new MemoryStream();
			DeflateStream d = new DeflateStream(m, CompressionMode.Compress, true); // raw deflate, no header
			d.Write(content, 0, content.Length);
			d.Close();
			Hashtable result = new Hashtable();
			result["content"] = m.ToArray();
			result["inflatedSize"] = content.Length;
			return new XmlRpcResponse(result);
		}

		XmlRpcResponse getTables()
		{
			if (File.Exists(path("busy"))) return new XmlRpcResponse(false);
			if (!File.Exists(path("tables.xml")))
				return new XmlRpcResponse(99, "DC305 does not have any herd data loaded");
			XmlTextReader r = new XmlTextReader(path("tables.xml"));
			r.XmlResolver = null;
			try
			{
				XmlRpcDeserializer deserializer = new XmlRpcDeserializer();
				while (r.Read()) deserializer.DeserializeNode(r);
				return new XmlRpcResponse(deserializer._value);
			}
			finally
			{
				r.Close();
			}
		}

		// ---- POST /POST ----

		string storePost(HttpListenerRequest request)
		{
			string fileName = request.Headers["fileName"];
			if (fileName == null) return "No fileName";
			string name = fileName.Substring(fileName.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
			string dir = path("posted");
			lock (fileLock)
			{
				Directory.CreateDirectory(dir);
				FileStream fs = new FileStream(Path.Combine(dir, name), FileMode.Create);
				try
				{
					request.InputStream.CopyTo(fs);
				}
				finally
				{
					fs.Close();
				}
			}
			return "TRUE";
		}
	}
}
