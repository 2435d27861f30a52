// Stands in for the Nwc XML-RPC client library (Nwc.XmlRpc.XmlRpcException), which is not available here.
using System;

namespace Nwc.XmlRpc
{
	/// <summary>A failure of the XML-RPC exchange itself, e.g. -32100 when the reply is not XML-RPC.</summary>
	public class XmlRpcException : Exception
	{
		private int faultCode;

		public XmlRpcException(int code, string message) : base(message)
		{
			faultCode = code;
		}

		public int FaultCode { get { return faultCode; } }

		public string FaultString { get { return Message; } }
	}
}
