// Stands in for the Nwc XML-RPC client library (Nwc.XmlRpc.XmlRpcResponse), which is not available here.
using System;
using System.Collections;

namespace Nwc.XmlRpc
{
	/// <summary>The reply of a call. A fault is a response too: IsFault is set, Value holds the
	/// fault struct and FaultCode/FaultString its members.</summary>
	public class XmlRpcResponse
	{
		public object Value;
		public bool IsFault;
		public int FaultCode;
		public string FaultString;

		public XmlRpcResponse() { }

		public XmlRpcResponse(object value)
		{
			Value = value;
		}

		/// <summary>A fault reply.</summary>
		public XmlRpcResponse(int faultCode, string faultString)
		{
			Hashtable fault = new Hashtable();
			fault["faultCode"] = faultCode;
			fault["faultString"] = faultString;
			Value = fault;
			IsFault = true;
			FaultCode = faultCode;
			FaultString = faultString;
		}
	}
}
