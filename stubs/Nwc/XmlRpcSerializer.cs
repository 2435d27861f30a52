// Stands in for the Nwc XML-RPC client library (Nwc.XmlRpc.XmlRpcSerializer), which is not available here.
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Nwc.XmlRpc
{
	/// <summary>Writes an object as a bare XML-RPC typed element (no value wrapper around it):
	/// IDictionary as struct, IList as array, string, int (and byte/short/uint/enums) as i4,
	/// long as i8, bool as boolean, double (and float/decimal) as double, DateTime as
	/// dateTime.iso8601, byte[] as base64. null is written as an empty string. Numbers and
	/// dates are written in the invariant culture.</summary>
	public class XmlRpcSerializer
	{
		public const string ISO_DATETIME = @"yyyyMMdd\THH\:mm\:ss";

		public XmlRpcSerializer() { }

		public void SerializeObject(XmlTextWriter output, object obj)
		{
			if (obj == null)
				output.WriteElementString("string", "");
			else if (obj is byte[])
			{
				byte[] b = (byte[])obj;
				output.WriteStartElement("base64");
				output.WriteBase64(b, 0, b.Length);
				output.WriteEndElement();
			}
			else if (obj is string)
				output.WriteElementString("string", (string)obj);
			else if (obj is int || obj is short || obj is ushort || obj is byte || obj is sbyte || obj is uint || obj is Enum)
				output.WriteElementString("i4", Convert.ToInt64(obj).ToString(CultureInfo.InvariantCulture));
			else if (obj is long || obj is ulong)
				output.WriteElementString("i8", obj.ToString());
			else if (obj is bool)
				output.WriteElementString("boolean", ((bool)obj) ? "1" : "0");
			else if (obj is double || obj is float || obj is decimal)
				output.WriteElementString("double", Convert.ToDouble(obj).ToString("R", CultureInfo.InvariantCulture));
			else if (obj is DateTime)
				output.WriteElementString("dateTime.iso8601", ((DateTime)obj).ToString(ISO_DATETIME, CultureInfo.InvariantCulture));
			else if (obj is IDictionary)
			{
				IDictionary h = (IDictionary)obj;
				output.WriteStartElement("struct");
				foreach (DictionaryEntry e in h)
				{
					output.WriteStartElement("member");
					output.WriteElementString("name", e.Key.ToString());
					output.WriteStartElement("value");
					SerializeObject(output, e.Value);
					output.WriteEndElement();
					output.WriteEndElement();
				}
				output.WriteEndElement();
			}
			else if (obj is IList)
			{
				output.WriteStartElement("array");
				output.WriteStartElement("data");
				foreach (object o in (IList)obj)
				{
					output.WriteStartElement("value");
					SerializeObject(output, o);
					output.WriteEndElement();
				}
				output.WriteEndElement();
				output.WriteEndElement();
			}
			else
				output.WriteElementString("string", obj.ToString());
		}
	}
}
