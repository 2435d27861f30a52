// Stands in for the Nwc XML-RPC client library (Nwc.XmlRpc.XmlRpcRequest), which is not available here.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Nwc.XmlRpc
{
	/// <summary>An XML-RPC call over HTTP POST. A fault comes back as a response with IsFault;
	/// a transport failure (refused, timed out on every attempt) as WebException; a reply that
	/// is not XML-RPC as XmlRpcException(-32100).</summary>
	public class XmlRpcRequest
	{
		public delegate void incrementProgressBarHandler(int n);
		/// <summary>Percentage points of the bar as the reply is read (15 in all).</summary>
		public event incrementProgressBarHandler incrementProgressBar;

		public string MethodName;
		public ArrayList Params = new ArrayList();

		private static readonly int[] SHORT_TIMEOUTS = { 10000, 30000, 120000 };
		private static readonly int[] LONG_TIMEOUTS = { 30000, 60000, 120000 };
		/// <summary>Milliseconds allowed for each attempt, in order.</summary>
		public static int[] TIMEOUTS = SHORT_TIMEOUTS;
		private static bool longTimeouts;
		/// <summary>Longer attempts for slow links.</summary>
		public static bool LongTimeouts
		{
			get { return longTimeouts; }
			set { longTimeouts = value; TIMEOUTS = value ? LONG_TIMEOUTS : SHORT_TIMEOUTS; }
		}

		private const int PROGRESS_POINTS = 15;
		private int progressReported;

		public XmlRpcRequest() { }

		public XmlRpcRequest(string methodName, IList parameters)
		{
			MethodName = methodName;
			Params = new ArrayList(parameters);
		}

		/// <summary>Sends the call, one attempt per entry of TIMEOUTS while attempts time out.</summary>
		public XmlRpcResponse Send(string url, IList parameters)
		{
			Logger.WriteEntry("XML-RPC " + MethodName + " to " + url, LogLevel.Information);
			int[] timeouts = TIMEOUTS;
			for (int i = 0; ; i++)
			{
				try
				{
					return send(url, parameters, timeouts[i], true);
				}
				catch (WebException e)
				{
					if (e.Status != WebExceptionStatus.Timeout || i == timeouts.Length - 1)
					{
						Logger.WriteEntry(MethodName + ": " + e.Message, LogLevel.Error);
						throw;
					}
				}
			}
		}

		/// <summary>One quick attempt, no logging and no progress.</summary>
		public XmlRpcResponse SendSilent(string url, IList parameters)
		{
			return send(url, parameters, TIMEOUTS[0], false);
		}

		private XmlRpcResponse send(string url, IList parameters, int timeout, bool progress)
		{
			if (parameters == null) parameters = Params;
			MemoryStream body = new MemoryStream();
			XmlTextWriter w = new XmlTextWriter(body, new UTF8Encoding(false));
			w.WriteStartDocument();
			w.WriteStartElement("methodCall");
			w.WriteElementString("methodName", MethodName);
			w.WriteStartElement("params");
			XmlRpcSerializer serializer = new XmlRpcSerializer();
			foreach (object p in parameters)
			{
				w.WriteStartElement("param");
				w.WriteStartElement("value");
				serializer.SerializeObject(w, p);
				w.WriteEndElement();
				w.WriteEndElement();
			}
			w.WriteEndElement();
			w.WriteEndElement();
			w.WriteEndDocument();
			w.Flush();
			byte[] bytes = body.ToArray();

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "text/xml";
			request.ContentLength = bytes.Length;
			request.Timeout = timeout;
			request.ReadWriteTimeout = timeout;
			request.ServicePoint.Expect100Continue = false;
			Stream rs = request.GetRequestStream();
			rs.Write(bytes, 0, bytes.Length);
			rs.Close();

			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				// something answered, but not with an XML-RPC reply
				if (e.Status != WebExceptionStatus.ProtocolError) throw;
				if (e.Response != null) e.Response.Close();
				throw new XmlRpcException(-32100, "Server response is not XML-RPC: " + e.Message);
			}
			byte[] reply;
			try
			{
				ProgressStream ps = new ProgressStream();
				ps.setStream(response.GetResponseStream(), (int)response.ContentLength);
				progressReported = 0;
				if (progress) ps.Progress += new ProgressEventHandler(reportProgress);
				MemoryStream m = new MemoryStream();
				byte[] buf = new byte[8192];
				int n;
				while ((n = ps.Read(buf, 0, buf.Length)) > 0) m.Write(buf, 0, n);
				ps.Close();
				reply = m.ToArray();
			}
			finally
			{
				response.Close();
			}
			return parseResponse(reply);
		}

		private void reportProgress(int position, int length)
		{
			if (length <= 0 || incrementProgressBar == null) return;
			int points = (int)((long)Math.Min(position, length) * PROGRESS_POINTS / length);
			if (points > progressReported)
			{
				int delta = points - progressReported;
				progressReported = points;
				incrementProgressBar(delta);
			}
		}

		private static XmlRpcResponse parseResponse(byte[] reply)
		{
			XmlTextReader r = new XmlTextReader(new MemoryStream(reply));
			r.XmlResolver = null;
			XmlRpcDeserializer deserializer = new XmlRpcDeserializer();
			bool isResponse = false, haveFault = false, haveValue = false;
			try
			{
				while (r.Read())
				{
					if (r.NodeType == XmlNodeType.Element && r.Depth == 0 && !(isResponse = r.Name == "methodResponse")) break;
					deserializer.DeserializeNode(r);
					if (r.NodeType == XmlNodeType.EndElement && r.Name == "fault") haveFault = true;
					if (r.NodeType == XmlNodeType.EndElement && r.Name == "value") haveValue = true;
				}
			}
			catch (XmlException e)
			{
				throw new XmlRpcException(-32100, "Server response is not XML-RPC: " + e.Message);
			}
			catch (FormatException e)
			{
				throw new XmlRpcException(-32100, "Server response is not XML-RPC: " + e.Message);
			}
			finally
			{
				r.Close();
			}
			if (!isResponse || !haveValue)
				throw new XmlRpcException(-32100, "Server response is not XML-RPC");

			XmlRpcResponse response = new XmlRpcResponse(deserializer._value);
			if (haveFault)
			{
				Hashtable fault = deserializer._value as Hashtable;
				response.IsFault = true;
				if (fault != null)
				{
					if (fault["faultCode"] is int) response.FaultCode = (int)fault["faultCode"];
					response.FaultString = fault["faultString"] == null ? "" : fault["faultString"].ToString();
				}
			}
			return response;
		}
	}
}
