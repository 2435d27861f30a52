/*
 * Records changes as files under the herd's directory. Transactions are XML-RPC-serialized values
 * appended to the Transactions log, and batch commands are plain text lines appended to the Batch
 * log. Each log is a daily MM-dd-yy.TXT file. Once it grows past a size limit, the next write
 * renames it to a time-stamped MM-dd-yy-HH-mm-ss name and starts a fresh file. When a storage card
 * is installed and the log lives elsewhere, each write is mirrored into the card's CowCard.BAK
 * archive, or the first archive is run instead. Listing methods sort log files by the date in
 * their names, and reading a log wraps its bare value fragments in an array envelope so that the
 * XML-RPC deserializer can parse the whole file.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

using Nwc.XmlRpc;
using BRINENOR;
using CowCardAxim;

namespace Prevayler
{
	/// <summary>
	/// root abstract class, any serializable changes are transaction classes 
	/// </summary>
	public class Transaction
	{

		public Transaction() { }

		/// <summary>
		/// Today's batch path, rolled over at 5000 bytes. The returned name is always the plain
		/// daily name, because an oversized file is renamed out of the way first.
		/// </summary>
		static string getCurrentBatch() {
			CowCard cowCard = MainForm.instance.cowCard;
			string listDir = Services.dirName + "\\" +
							 cowCard.herd.overhead.herdId +
							 "\\Batch";
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(listDir)); 

			StorageCard.AssertDirectory(di);
			string pathName = di.FullName + Path.DirectorySeparatorChar + 
							  DateTime.Now.ToString("MM-dd-yy", System.Globalization.CultureInfo.InvariantCulture) +
							  ".TXT";
			if (File.Exists(pathName) &&
				new FileInfo(pathName).Length > 5000) {
				string newName = getNextFile(listDir, ".TXT");
				File.Move(pathName, newName);
			}
			return pathName;
		}

		/// <summary>
		/// Today's transaction log path, rolled over past fileLimit bytes.
		/// </summary>
		static string getCurrentLog() {
			CowCard cowCard = MainForm.instance.cowCard;
			string listDir = Services.dirName + "\\" +
							 cowCard.herd.overhead.herdId +
							 "\\Transactions";
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(listDir)); 

			StorageCard.AssertDirectory(di);
			string pathName = di.FullName + Path.DirectorySeparatorChar + 
							  DateTime.Now.ToString("MM-dd-yy", System.Globalization.CultureInfo.InvariantCulture) +
							  ".TXT";
			if (File.Exists(pathName) &&
				new FileInfo(pathName).Length > fileLimit) {
				string newName = getNextFile(listDir, ".TXT");
				File.Move(pathName, newName);
			}
			return pathName;
		}

		/// <summary>
		/// Card archive copy of the transaction log, under the first card's root in CowCard.BAK,
		/// rolled over past fileLimit.
		/// </summary>
		static string getTodaysArc() {
			string arcDir = "CowCard.BAK\\" +
				MainForm.instance.cowCard.herd.overhead.herdId;
			string arcPath = StorageCard.getFirstCardInfo()[0].ToString() +
				Path.DirectorySeparatorChar +
				arcDir;
			string listPath = arcPath + '\\' + "Transactions";
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(listPath)); 

			StorageCard.AssertDirectory(di);
			string pathName = di.FullName + Path.DirectorySeparatorChar + 
							  DateTime.Now.ToString("MM-dd-yy", System.Globalization.CultureInfo.InvariantCulture) +
				".TXT";
			if (File.Exists(pathName) &&
				new FileInfo(pathName).Length > fileLimit) {
				string newName = getNextFile(listPath, ".TXT");
				File.Move(pathName, newName);
			}
			return pathName;
		}

		/// <summary>
		/// Card archive copy of the batch log, rolled over past 20000 bytes.
		/// </summary>
		public static string getTodaysBatchArc() {
			string arcDir = "CowCard.BAK\\" +
				MainForm.instance.cowCard.herd.overhead.herdId;
			string arcPath = StorageCard.getFirstCardInfo()[0].ToString() +
				Path.DirectorySeparatorChar +
				arcDir;
			string listPath = arcPath + '\\' + "Batch";
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(listPath)); 

			StorageCard.AssertDirectory(di);
			string pathName = di.FullName + Path.DirectorySeparatorChar + 
							  DateTime.Now.ToString("MM-dd-yy", System.Globalization.CultureInfo.InvariantCulture) +
				".TXT";
			if (File.Exists(pathName) &&
				new FileInfo(pathName).Length > 20000) {
				string newName = getNextFile(listPath, ".TXT");
				File.Move(pathName, newName);
			}
			return pathName;
		}
		
		static string getTodaysIncrementalFile(string listDir, string extension) {
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(listDir)); 
			StorageCard.AssertDirectory(di);
			// The name is the current time to the second, so it is one that dateFromFilename
			// parses as a long name.
			string pathName = di.FullName + Path.DirectorySeparatorChar + 
							  DateTime.Now.ToString(longDateFormat).Replace("/","-") +
							  ".TXT";
			return pathName;

		}

		/// <summary>
		/// Keeps building names from the current time until one does not already exist.
		/// </summary>
		static string getNextFile(string listDir, string extension) {
			string candidate = getTodaysIncrementalFile(listDir, extension);
			while (File.Exists(candidate)) {
				candidate = getTodaysIncrementalFile(listDir, extension);
			}
			return candidate;
		}

		/// <summary>
		/// The .BAK paths use the time-stamped name and only ensure that the directory exists.
		/// Nothing is written here.
		/// </summary>
		public static string getTodaysBak() {
			CowCard cowCard = MainForm.instance.cowCard;
			string listDir = Services.dirName + "\\" +
							 cowCard.herd.overhead.herdId +
							 "\\Transactions";
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(listDir)); 

			StorageCard.AssertDirectory(di);
			string pathName = di.FullName + Path.DirectorySeparatorChar + 
							  DateTime.Now.ToString(longDateFormat).Replace("/","-") +
							  ".BAK";
			return pathName;
		}

		public static string getTodaysBatchBak() {
			CowCard cowCard = MainForm.instance.cowCard;
			string listDir = Services.dirName + "\\" +
							 cowCard.herd.overhead.herdId +
							 "\\Batch";
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(listDir)); 

			StorageCard.AssertDirectory(di);
			string pathName = di.FullName + Path.DirectorySeparatorChar + 
							  DateTime.Now.ToString(longDateFormat).Replace("/","-") +
							  ".BAK";
			return pathName;
		}
		public static string getTodaysBreedingBak() {
			CowCard cowCard = MainForm.instance.cowCard;
			string listDir = Services.dirName + "\\" +
							 cowCard.herd.overhead.herdId +
							 "\\Breedings";
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(listDir)); 

			StorageCard.AssertDirectory(di);
			string pathName = di.FullName + Path.DirectorySeparatorChar + 
							  DateTime.Now.ToString(longDateFormat).Replace("/","-") +
							  ".BAK";
			return pathName;
		}




		/**
		 * serialize an object as XML
		 * writes it out to a file named by the class, with the current time
		 **/
		public static void persistAsXml(object obj) {
			// Only public instance fields are recorded, each under its field name. A field whose
			// value cannot be read is left out.
			System.Reflection.FieldInfo[] fields = obj.GetType().GetFields
				(System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public);
			Hashtable t = new Hashtable(fields.Length);
			foreach (System.Reflection.FieldInfo fieldInfo in fields) {
				try {
					t.Add(fieldInfo.Name,fieldInfo.GetValue(obj));
				}
				catch (Exception e) {
				}
			}
			// The class name is stored with the fields so that readers can tell record types
			// apart.
			t.Add("ObjectType",obj.GetType().Name);
			persistAsXml(t);
		}


		/// <summary>
		/// Pairs headers[i] with record[i], so record must be at least as long as headers. A
		/// duplicate header throws.
		/// </summary>
		public static void persistAsXml(string[] headers, object[] record) {
			Hashtable t = new Hashtable();
			for (int i = 0; i < headers.Length; i++) {
				t.Add(headers[i],record[i]);
			}
			persistAsXml(t);
		}

		public static void persistAsXml(Hashtable fields) {
			string pathName = getCurrentLog();
			// This write to the main log is not guarded, so its errors reach the caller. Only the
			// archive copy below ignores failures.
			xmlEnvelopeAppend(fields, pathName);

			// if they're not mounted, we can't write there.  Assume they're never unmounted for now.
			if (StorageCard.isInstalled() &&
				!isOnSDCard(pathName)) {
				// The card's first archive copies the log with this entry in it; after that the
				// entry is appended.
				if (!Archive.isArchived()) {
					Archive.archive();
				}
				else try {
					xmlEnvelopeAppend(fields, getTodaysArc());
				}
				catch (Exception e) {
				}
			}
		}


		public static void persistAsTxt(string line) {
			// An empty line is ignored and creates no file.
			if (line.Equals("")) {
				return;
			}
			string pathName = getCurrentBatch();
			persistAsTxt(line, pathName);

			// if they're not mounted, we can't write there.  Assume they're never unmounted for now.
			if (StorageCard.isInstalled() &&
				!isOnSDCard(pathName)) {
				if (!Archive.isArchived()) {
					Archive.archive();
				}
				else try {
					// Archive write errors are ignored, so the main batch log stays the reference
					// copy.
					persistAsTxt(line, getTodaysBatchArc());
				}
				catch (Exception e) {
				}
			}
		}

		public static bool isOnSDCard(string path) {
			// Compares against the host form of the first card's root, so paths must be in host
			// form too.
			string sdPrefix = NativeMethods.hostPath("\\" + StorageCard.getFirstCardInfo()[0].ToString());
			return(path.StartsWith(sdPrefix));
		}

		/**
		 * write out a set of XML elements to a new file
		 */
		public static void xmlEnvelopeRewrite(ArrayList arrayList, string pathName) {
			// Writes the same value fragments as xmlEnvelopeAppend, but truncates the file first.
			// It then runs a fresh archive.
			XmlRpcSerializer rpcSerializer = new XmlRpcSerializer();
			FileStream fs = new FileStream(pathName, FileMode.Create);
			XmlTextWriter xmlOut = new XmlTextWriter(new StreamWriter(fs));
			try {
				xmlOut.Formatting = Formatting.Indented;
				xmlOut.Indentation = 2;
				for (int i=0; i < arrayList.Count; i++) {
					xmlOut.WriteRaw("\r\n<value>");
					rpcSerializer.SerializeObject(xmlOut, arrayList[i]);
					xmlOut.WriteRaw("\r\n</value>");
				}
			}
			finally {
				xmlOut.Close();
			}
			Archive.archive();
		}

		public static ArrayList dePersistXmlFile(string filePath) {
			// The file is closed when the deserializer closes its wrapper stream.
			ArrayList result =
				(ArrayList) xmlEnvelopeDeserialize(new FileStream(filePath, FileMode.Open));
			return result;
		}

		public static string[] getTransactions() {
			CowCard cowCard = MainForm.instance.cowCard;
			string[] filesToProcess = new string[0];

			// Any directory failure gives an empty list. A sort failure leaves the files in
			// directory order.
			try {
				string listDir = Services.dirName + "\\" +
					cowCard.herd.overhead.herdId +
					"\\Transactions";
				DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(listDir)); 
				StorageCard.AssertDirectory(di);
				filesToProcess = Directory.GetFiles(di.FullName, "*.TXT");
				try {
					Array.Sort(filesToProcess, 0, filesToProcess.Length, new FileDateComparer());
				}
				catch (Exception ouch) {
				}
			}
			catch (Exception f) {
			}
			return filesToProcess;
		}

		public static string[] getBatchCommands() {
			CowCard cowCard = MainForm.instance.cowCard;
			string listDir = Services.dirName + "\\" +
				cowCard.herd.overhead.herdId +
				"\\Batch";
			// Unlike getTransactions, directory errors here reach the caller.
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(listDir)); 
			StorageCard.AssertDirectory(di);
			string[] files = Directory.GetFiles(di.FullName, "*.TXT");
			try {
				Array.Sort(files, 0, files.Length, new FileDateComparer());
			}
			catch (Exception ouch) {
			}
			return files;
		}
			
		/// <summary>
		/// Orders log files oldest first by the date encoded in their names.
		/// </summary>
		private class FileDateComparer : IComparer
		{
			int IComparer.Compare(Object x, Object y)  {
				DateTime t1 = dateFromFilename((string) x);
				DateTime t2 = dateFromFilename((string) y);
				return t1.CompareTo(t2);
			}

			static DateTime dateFromFilename(string fullpath) {
				DateTime date = DateTime.Now;
				try {
					int slash = fullpath.LastIndexOf(Path.DirectorySeparatorChar);
					int dot = fullpath.LastIndexOf('.');
					// The name is taken between the last separator and the last dot.
					string shortName = fullpath.Substring(slash+1,dot-slash-1);
					if (shortName.Length > 8) { // new names have time specified
						date = DateTime.ParseExact(shortName,longDateFormat,null);
					} else {
						// A plain day file, MM-dd-yy, is read as that day at 23:59:59, so it sorts
						// after the time-stamped pieces rolled over earlier that day. A name that
						// cannot be parsed gets the current time.
						shortName = shortName + "-23-59-59"; // old batch txt file end of day
						date = DateTime.ParseExact(shortName,longDateFormat,null);
					}
				}
				catch (Exception e) {
				}
				return date;
			}
		} 


		/**
		 * serialization helper methods.
		 **/
		public static void xmlEnvelopeAppend(object obj, string pathName) {
			XmlRpcSerializer rpcSerializer = new XmlRpcSerializer();
			FileStream fs = new FileStream(pathName, FileMode.Append);
			XmlTextWriter xmlOut = new XmlTextWriter(new StreamWriter(fs));
			try {
				xmlOut.Formatting = Formatting.Indented;
				xmlOut.Indentation = 2;
				// Each call adds one value element, and the file never gets a root element. That
				// is why reading it needs EnvelopeXMLStream.
				xmlOut.WriteRaw("\r\n<value>");
				rpcSerializer.SerializeObject(xmlOut, obj);
				xmlOut.WriteRaw("\r\n</value>");
			}
			finally {
				xmlOut.Close();
			}
		}

		public static void persistAsTxt(string line, string pathName) {
			FileStream fs = new FileStream(pathName, FileMode.Append);
			try {
				// Appends the line as given, with no separator added.
				fs.Write(Overhead.encoding.GetBytes(line), 0, line.Length);
			}
			finally {
				fs.Close();
			}
			return;
		}

		/// <summary>
		/// Read-only stream that yields "&lt;array&gt;&lt;data&gt;", then the wrapped file, then
		/// "&lt;/data&gt;&lt;/array&gt;", so the appended value fragments parse as one XML-RPC
		/// array.
		/// </summary>
		private class EnvelopeXMLStream : System.IO.Stream {
			/*
			 * this class wraps the underlying fileStream into 
			 * xml fragments can be deserialized from Xml files.
			 * Should behave just like the original stream.
			 */

			Stream encapsulatedStream;
			private static byte[] envelopePrefix = 
				Overhead.encoding.GetBytes("<array><data>");
			private static byte[] envelopeSuffix = 
				Overhead.encoding.GetBytes("</data></array>");

			MemoryStream prefixStream = new MemoryStream(envelopePrefix);
			MemoryStream suffixStream = new MemoryStream(envelopeSuffix);
			public EnvelopeXMLStream(Stream encapsulatedStream) {
				this.encapsulatedStream = encapsulatedStream;
			}

			public override int ReadByte() {
				// Returns the next byte, -1 if we're out of data.
				int result = prefixStream.ReadByte();
				// The next source is tried only after the previous one returns -1.
				if (result == -1) {
					result = encapsulatedStream.ReadByte();
				}
				if (result == -1) {
					result = suffixStream.ReadByte();
				}
				return result;
			}

			public override bool CanRead { get { return true; } }

			public override bool CanSeek { get { return false; } }

			public override bool CanWrite { get { return false; } }

			public override long Position {
				get {
					throw new Exception ("Not Implemented"); 
				}
				set {
					throw new Exception ("Not Implemented"); 
				}
			}

			/// <summary>
			/// The sum of all three parts, which requires the wrapped stream to support Length.
			/// </summary>
			public override long Length {
				get {
					return prefixStream.Length
						+ encapsulatedStream.Length
						+ suffixStream.Length;
				}
			}

			public override void Flush() {
				throw new Exception ("Not Implemented"); 
			}

			public override long Seek(long offset, SeekOrigin origin) {
				throw new Exception ("Not Implemented"); 
			}

			/// <summary>
			/// Fills the buffer one byte at a time across all three parts. It returns fewer than
			/// count at the end, and 0 once everything has been read.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count) {
				// copy alternates prefix, stream data, suffix
				for (int i=0; i < count; i++) {
					int result = ReadByte();
					if (result == -1) {  
						return i; // we're out of data
					}
					// if count > data, we return EOF
					buffer[offset + i] = (byte) result; 
				}
				return count; // we had lots of data
			}

			public override void Write(byte[] buffer, int offset, int count) {
				throw new Exception ("Not Implemented"); 
			}

			public override void SetLength(long l) {
				throw new Exception ("Not Implemented"); 
			}

			// close the wrapped stream
			public override void Close() {
				encapsulatedStream.Close();
			}
		}

		/**
		 * Envelopes and deserializes prior to call
		 */
		public static Object xmlEnvelopeDeserialize(FileStream fileStream) {
			EnvelopeXMLStream envelopeStream = new EnvelopeXMLStream(fileStream);

			XmlTextReader xmlIn = new XmlTextReader(envelopeStream);
			try {
				XmlRpcDeserializer deserializer = new XmlRpcDeserializer();
				bool faultFlag = false;
				// Every node is passed to the deserializer, and the loop also watches for the end
				// of a fault element.
				while (xmlIn.Read()) {
					deserializer.DeserializeNode(xmlIn);

					switch (xmlIn.NodeType) {
					case System.Xml.XmlNodeType.EndElement:
						switch (xmlIn.Name) {
						case "fault":
							faultFlag = true;
							break;
						case "param":
							break;
						}
						break;
					}
				}
				if (faultFlag) {
					throw new Exception("Serialization Fault");
				}
				// The outer array built from the envelope becomes the list of logged values, in
				// file order.
				return ((ArrayList) deserializer._value);
			}
			finally {
				xmlIn.Close();
			}
			
		}
		/// <summary>
		/// Byte size past which the transaction logs and their archive copies roll over.
		/// </summary>
		private static int fileLimit = 259522;
		/// <summary>
		/// Format of time-stamped file names. dateFromFilename also uses it to parse them.
		/// </summary>
		private static string longDateFormat = "MM-dd-yy-HH-mm-ss";
	} // Transaction
} // namespace Prevayler
