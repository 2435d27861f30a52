// Stands in for the Nwc XML-RPC client library (Nwc.XmlRpc.XmlRpcDeserializer), which is not available here.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Nwc.XmlRpc
{
	/// <summary>A push parser: feed it every node of an XmlTextReader; _value is the last
	/// complete value (the outermost one once the input is read). Accepts typed elements with
	/// or without a value wrapper, untyped value text as string, int and i4, empty elements.</summary>
	public class XmlRpcDeserializer
	{
		public object _value;

		private Stack containers = new Stack(); // of Context: the open structs and arrays
		private StringBuilder text = new StringBuilder();
		private bool valueDone; // a typed value ended inside the current <value>

		public XmlRpcDeserializer() { }

		public void DeserializeNode(XmlTextReader reader)
		{
			switch (reader.NodeType)
			{
				case XmlNodeType.Element:
					text.Length = 0;
					bool empty = reader.IsEmptyElement;
					switch (reader.Name)
					{
						case "value":
							valueDone = false;
							if (empty) setValue("");
							break;
						case "struct":
						case "array":
							object container = reader.Name == "struct" ? (object)new Hashtable() : new ArrayList();
							if (empty) setValue(container);
							else
							{
								Context c = new Context();
								c.Container = container;
								containers.Push(c);
							}
							break;
						case "name":
							if (empty) setName("");
							break;
						default:
							if (empty && isScalar(reader.Name)) setValue(parse(reader.Name, ""));
							break;
					}
					break;
				case XmlNodeType.Text:
				case XmlNodeType.CDATA:
				case XmlNodeType.Whitespace:
				case XmlNodeType.SignificantWhitespace:
					text.Append(reader.Value);
					break;
				case XmlNodeType.EndElement:
					switch (reader.Name)
					{
						case "value":
							if (!valueDone) setValue(text.ToString());
							break;
						case "struct":
						case "array":
							setValue(((Context)containers.Pop()).Container);
							break;
						case "name":
							setName(text.ToString());
							break;
						default:
							if (isScalar(reader.Name)) setValue(parse(reader.Name, text.ToString()));
							break;
					}
					break;
			}
		}

		private void setName(string name)
		{
			if (containers.Count == 0) return;
			Context c = (Context)containers.Pop();
			c.Name = name;
			containers.Push(c);
		}

		private void setValue(object v)
		{
			_value = v;
			valueDone = true;
			if (containers.Count == 0) return;
			Context c = (Context)containers.Peek();
			if (c.Container is ArrayList) ((ArrayList)c.Container).Add(v);
			else if (c.Name != null) ((Hashtable)c.Container)[c.Name] = v;
		}

		private static bool isScalar(string name)
		{
			switch (name)
			{
				case "string": case "i4": case "int": case "i8": case "boolean":
				case "double": case "dateTime.iso8601": case "base64":
					return true;
			}
			return false;
		}

		private static readonly string[] dateFormats = {
			@"yyyyMMdd\THH\:mm\:ss", @"yyyy-MM-dd\THH\:mm\:ss", @"yyyyMMdd\THHmmss", @"yyyy-MM-dd\THH\:mm\:ssK" };

		private static object parse(string type, string s)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			switch (type)
			{
				case "i4":
				case "int": return int.Parse(s.Trim(), inv);
				case "i8": return long.Parse(s.Trim(), inv);
				case "boolean": s = s.Trim(); return s == "1" || s.ToLower() == "true";
				case "double": return double.Parse(s.Trim(), NumberStyles.Float, inv);
				case "dateTime.iso8601": return DateTime.ParseExact(s.Trim(), dateFormats, inv, DateTimeStyles.None);
				case "base64": return Convert.FromBase64String(s);
			}
			return s;
		}
	}
}
