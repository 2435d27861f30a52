using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Windows.Forms;
using BRINENOR;

/// <summary>
/// Provides Methods to serialize and deserialise public fields of objects.
/// ... suppurts Compact Framework
/// </summary>
namespace Nwc.XmlRpc
{
	public class ObjectSerializer
	{
		#region getUniqueFileName

		/// <summary>
		/// Shared between calls so names stay increasing even when the clock has not moved.
		/// </summary>
		static long lastTicks = 0;
		/// <summary>
		/// Generates a unique name for serialization (mainly for debugging)
		/// </summary>
		/// <remarks>This will not work in general -ployjumping can generate two objects per second</remarks>
		public static string getUniqueFileName()
		{
			long ticks = System.DateTime.Now.Ticks; // returns 100 ns tick

			// Two calls within the same tick get consecutive values, e.g. ticks 1000 then 1000
			// give 1000 and 1001.
			if(ticks <= lastTicks)
				lastTicks++;
			else
				lastTicks = ticks;

			return lastTicks + ".txt";
		}

		#endregion


		#region xmlSerializePublicFields

		/// <summary>
		/// Defaults the directory to the one holding the running assembly.
		/// </summary>
		private static string defaultDirName = CowCardAxim.NativeMethods.programFolder();

		public static void xmlSerializePublicFields(object obj, string fileName)
		{
			FileInfo file = new FileInfo(CowCardAxim.NativeMethods.hostPath(ObjectSerializer.defaultDirName + "\\" + fileName));
			xmlSerializePublicFields(obj, file);
		}

		public static void xmlSerializePublicFields(object obj, FileInfo fi)
		{
			Hashtable h = null;

			if(obj is Hashtable)
			{
				h = (Hashtable)obj;
			}
			else
			{
				// The object to be serialized is not a hash table.
				// A hash table is created containing all public fields of the object.

				FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);

				h = new Hashtable(fields.Length);

				// The "ObjectType" key records the type name next to the field values.
				h.Add("ObjectType", obj.GetType().ToString());

				foreach(FieldInfo field in fields)
				{
					try
					{
						// A field whose value cannot be read or whose name clashes with a key
						// already added is left out.
						h.Add(field.Name,field.GetValue(obj));
					}
					catch(Exception){}
				}
			}
			
			// a hash table is produced. serilize that.

			{
				XmlRpcSerializer serializer = new XmlRpcSerializer();
				
				{
					XmlTextWriter writer = new XmlTextWriter(new StreamWriter(fi.FullName));
					try{
						// get some nice layout
						writer.Formatting = Formatting.Indented;
						writer.Indentation = 2;

						serializer.SerializeObject(writer,h);
					}finally{
						writer.Close();
					}
				}
			}
			
		}
		
		#endregion

		#region xmlEnvelopeAppend

		public static void xmlEnvelopeAppend(object obj, string pathName)
		{
			XmlRpcSerializer serializer = new XmlRpcSerializer();

			FileStream fs = new FileStream(pathName,FileMode.Append);
			XmlTextWriter writer = new XmlTextWriter(new StreamWriter(fs));
			try{
				// get some nice layout
				writer.Formatting = Formatting.Indented;
				writer.Indentation = 2;

				// Appending closes the previous value element and opens a new one, so each
				// appended object sits in its own value element within the envelope that
				// xmlEnvelopeDeserialize reads back.
				writer.WriteRaw("\n</value>");
				writer.WriteRaw("\n<value>");
				serializer.SerializeObject(writer,obj);
			}finally{
				writer.Close();
			}
		}

		#endregion

		#region xmlEnvelopeSerialize
		public static void xmlEnvelopeSerialize(object obj, string pathName)
		{
			XmlRpcSerializer serializer = new XmlRpcSerializer();

			FileStream fs = new FileStream(pathName,FileMode.Create);
			XmlTextWriter writer = new XmlTextWriter(new StreamWriter(fs));
			try{
				// get some nice layout
				writer.Formatting = Formatting.Indented;
				writer.Indentation = 2;

				serializer.SerializeObject(writer,obj);
			}finally{
				writer.Close();
			}
		}

		public static void herdXmlEnvelopeAppend(object obj, string fileName, string dirName)
		{
			StorageCard.AssertDirectory(dirName);
			string pathName = CowCardAxim.NativeMethods.hostPath(dirName + '\\' + fileName);
			xmlEnvelopeAppend(obj,pathName);
		}

		#endregion

		#region xmlDeserializePublicFields

		public static void xmlDeserializePublicFields(object obj, string fileName, string dirName)
		{
			if(dirName == null)
				dirName = ObjectSerializer.defaultDirName;

			string pathName = CowCardAxim.NativeMethods.hostPath(dirName + '\\' + fileName);
			xmlDeserializePublicFields(obj,pathName);
		}

		public static void xmlDeserializePublicFields(object obj, string fullFileName)
		{
			XmlTextReader r = new XmlTextReader(new StreamReader(fullFileName));
			// With the resolver set to null, no external entity or DTD referenced by the file is
			// fetched.
			r.XmlResolver = null;
			try
			{
				XmlRpcDeserializer deserializer = new XmlRpcDeserializer();
				
				bool haveFault = false;
				// read the file
				while (r.Read())
				{
					deserializer.DeserializeNode(r);
					// Only a fault end element changes the result; a param end element is matched
					// but does nothing.
					if ((r.NodeType == XmlNodeType.EndElement) )
					{
						switch (r.Name)
						{
							case "fault":
								haveFault = true;
								break;
							case "param":
								break;
						}
					}
				}
				
				// Did we exit the loop due to an encountered fault, rather than
				// the detection of a value? err...
				if (!haveFault)
				{
					Hashtable h = (Hashtable)deserializer._value;
				
					FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
				
					foreach(FieldInfo field in fields)
					{
						try
						{
							// Fields missing from the file are set to null; a value of the wrong
							// type fails SetValue and leaves that field as it was.
							field.SetValue(obj,h[field.Name]);
						}
						catch(Exception){};
					}
				}
			}
			finally
			{
				r.Close(); // ensures that resources are properly released, especially the StreamReader
			}
		}

		public static Hashtable xmlDeserializePublicFields(string fileName, string dirName)
		{
			if(dirName == null)
				dirName = ObjectSerializer.defaultDirName;
			string fullFileName = CowCardAxim.NativeMethods.hostPath(dirName + '\\' + fileName);
			return xmlDeserializePublicFields(fullFileName);
		}

		public static void zap(string FileName, string dirName)
		{
			if(dirName == null)
				dirName = ObjectSerializer.defaultDirName;
			string fullFileName = CowCardAxim.NativeMethods.hostPath(dirName + '\\' + FileName);
			File.Delete(fullFileName);
		}

		public static Hashtable xmlDeserializePublicFields(string path)
		{
			XmlTextReader r = new XmlTextReader(new StreamReader(path));
			r.XmlResolver = null;
			try
			{
				XmlRpcDeserializer deserializer = new XmlRpcDeserializer();
				
				bool haveFault = false;
				// read the file
				while (r.Read())
				{
					deserializer.DeserializeNode(r);
					if ((r.NodeType == XmlNodeType.EndElement) )
					{
						switch (r.Name)
						{
							case "fault":
								haveFault = true;
								break;
							case "param":
								break;
						}
					}
				}
				
				// Did we exit the loop due to an encountered fault, rather than
				// the detection of a value? err...
				if (haveFault)
					throw new Exception("Serialization Fault");
				
				Hashtable h = (Hashtable)deserializer._value;
				
				return h;
			}
			finally
			{
				r.Close(); // ensures that resources are properly released, especially the StreamReader
			}
		}
		
		public static Hashtable xmlDeserialize(FileStream fs)
		{
			// Forces UTF-8 decoding whatever the stream starts with.
			XmlTextReader r = new XmlTextReader(new StreamReader(fs,System.Text.Encoding.UTF8));
			r.XmlResolver = null;
			try
			{
				XmlRpcDeserializer deserializer = new XmlRpcDeserializer();
				
				bool haveFault = false;
				// read the file
				while (r.Read())
				{
					deserializer.DeserializeNode(r);
					if ((r.NodeType == XmlNodeType.EndElement) )
					{
						switch (r.Name)
						{
							case "fault":
								haveFault = true;
								break;
							case "param":
								break;
						}
					}
				}
				
				// Did we exit the loop due to an encountered fault, rather than
				// the detection of a value? err...
				if (haveFault)
					throw new Exception("Serialization Fault");
				
				Hashtable h = (Hashtable)deserializer._value;
				
				return h;
			}
			finally
			{
				r.Close(); // ensures that resources are properly released, especially the StreamReader
			}
		}


		public static object xmlEnvelopeDeserialize(string path)
		{
			FileStream fs = new FileStream(path,FileMode.Open);
			return xmlEnvelopeDeserialize(fs);
		}

		public static object xmlEnvelopeDeserialize(FileStream fileStream)
		{
			// Reads the file through EnvelopeXMLStream; the result must deserialize to an
			// ArrayList or the cast throws.
			EnvelopeXMLStream em = new EnvelopeXMLStream(fileStream);
			XmlTextReader r = new XmlTextReader(em);
			r.XmlResolver = null;

			try
			{
				XmlRpcDeserializer deserializer = new XmlRpcDeserializer();
				
				bool haveFault = false;
				// read the file
				while (r.Read())
				{
					deserializer.DeserializeNode(r);
					if ((r.NodeType == XmlNodeType.EndElement) )
					{
						switch (r.Name)
						{
							case "fault":
								haveFault = true;
								break;
							case "param":
								break;
						}
					}
				}
				
				// Did we exit the loop due to an encountered fault, rather than
				// the detection of a value? err...
				if (haveFault)
					throw new Exception("Serialization Fault");
				
				ArrayList list = (ArrayList)deserializer._value;
				
				return list;
			}
			finally
			{
				r.Close();
			}
		}

		#endregion

		#region getArrayFromCSV

		private static char[] delimiter = ",".ToCharArray();
		
		private static System.Globalization.DateTimeFormatInfo _dateFormat = new System.Globalization.DateTimeFormatInfo();
		public static ArrayList getArrayFromCSV(string pathName)
		{
			// Set on each call because the format object is shared; "F" below parses values like
			// 20240101T08:30:00 with this pattern.
			_dateFormat.FullDateTimePattern = @"yyyyMMdd\THH\:mm\:ss";

			StreamReader sr = new StreamReader(pathName);
			try
			{
				// Build Types
				string s = sr.ReadLine();
				if (s == null) return new ArrayList();
				string[] fields = s.Split(delimiter);
				// Get the types of fields
				string[] types = new string[fields.Length];
				for(int i=0;i<fields.Length;i++)
				{
					// extract and modify types
					string type = "String";
					try
					{
						string field = fields[i];
						// Header cells look like "Name(int)"; a cell with no parentheses makes
						// Substring throw, so the cell keeps its full text and is typed String.
						int startType = field.IndexOf('(')+1;
						int endType = field.IndexOf(')');
						type = field.Substring(startType,endType - startType);
						field = field.Substring(0,startType-1).Trim();
						fields[i] = field;
					}catch(Exception)
					{
						// type error, default to string
					}
					types[i] = type;
				}

				ArrayList returnObject = new ArrayList();
				while((s= sr.ReadLine()) !=null)
				{
					object[] values = s.Split(delimiter);
					Hashtable hvalues = new Hashtable();
					for(int i=0;i<fields.Length;i++)
					{
						// Every row needs at least as many cells as the header, or indexing throws
						// and the whole read fails.
						string value = values[i].ToString();
						// Type names are matched case-sensitively; an unknown type adds no entry
						// for that column.
						if(types[i].Equals("int")) 	 hvalues.Add(fields[i],Int32.Parse(value));
						// Only the exact text "1" is true.
						if(types[i].Equals("bool")) 	 hvalues.Add(fields[i],"1"==value);
						if(types[i].Equals("double")) hvalues.Add(fields[i],Double.Parse(value));
						if(types[i].Equals("DateTime")) hvalues.Add(fields[i],DateTime.ParseExact(value,"F",_dateFormat));
						if(types[i].Equals("String")) hvalues.Add(fields[i],value);
					}
					returnObject.Add(hvalues);
				}
				return returnObject;
			}finally
			{		
				sr.Close();
			}
		}
		#endregion
	}
}
