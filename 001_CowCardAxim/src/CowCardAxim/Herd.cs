// The herd on this device: its Overhead (the dc305.getTables struct) and its herd file of cow blocks.
// The layout of both is described at the top of Overhead.cs.
//
// For the start (MainForm):
//   Herd Herd.open(string dir)          the saved herd in dir (Services.dirName): the first <herdId>.HRD there
//                                       with its <herdId>.XML; null when dir holds none. Works offline.
//   Herd Herd.refresh(string serverUrl) dc305.getTables + dc305.getFileDeflated("<herdId>.HRD") from the
//                                       server (e.g. TestNetworkForm.getXmlrpcUrl()), saved into Services.dirName
//                                       as <herdId>.HRD + <herdId>.XML, then opened; throws on a fault, on no
//                                       answer (WebException) and when the server is busy. Reads
//                                       MainForm.setupProperties "PenMask"/"RefreshControls" as ParsesOverhead does.
//   new Herd(string fileName)           opens one saved herd file (the herd chooser's HerdSelectorItem.Path).
//   string getIdFromEid(string eid)     RFID: the cow id of a tag, null when the herd has no such EID.
//   void addEid(string eid, string id)  RFID: a tag given to a cow on this device (write the NewCow too);
//                                       zapCow(eid, id) undoes it.
// Services.herd forwards to MainForm.instance.cowCard.herd (keep CowCard.herd a plain field), so setting
// either one sets both; Services.dirName is the folder of herd.getFileName() once a herd is open.
// For ViewCowForm: CowRecord.Bytes (the whole block, after cow.load()), Overhead.NFDAT (fresh date item,
// Overhead.dateForDays(cow.getItemAsNumber(Overhead.NFDAT))) and overhead.herdAverage for
// new TestDays(overhead, cow.Bytes, freshDate, overhead.herdAverage) / new WeeklyMilkWeights(overhead, cow.Bytes).
using System;
using System.Collections;
using System.IO;
using BRINENOR;
using Nwc.XmlRpc;

namespace CowCardAxim
{
	public class Herd
	{
		public Overhead overhead;
		/// <summary>The pen being worked; -1 = none (or ALL).</summary>
		public int currentPen = -1;

		string fileName;
		Hashtable blocks = new Hashtable();	// cow id (string) -> block number
		Hashtable eids = new Hashtable();	// EID (string) -> cow id (string)
		Hashtable added = new Hashtable();	// the EIDs of addEid
		FileStream batch;

		public Herd(string fileName)
		{
			this.fileName = fileName;
			ArrayList saved = Prevayler.Transaction.dePersistXmlFile(Path.ChangeExtension(fileName, ".XML"));
			overhead = new Overhead((Hashtable)saved[0]);
			int eidItem = overhead.itemNumber("EID");
			batchOpen();
			try
			{
				long n = batch.Length / overhead.blockSize;
				for (int i = 0; i < n; i++)
				{
					CowRecord cow = read(i);
					if (cow.intId == 0) continue;	// an empty block
					blocks[cow.id] = i;
					string eid = cow.getItemAsString(eidItem);
					if (eid.Length > 0) eids[eid] = cow.id;
				}
			}
			finally
			{
				batchClose();
			}
		}

		/// <summary>
		/// The saved herd in dir, or null when it holds none.
		/// </summary>
		public static Herd open(string dir)
		{
			if (!Directory.Exists(dir)) return null;
			string[] files = Directory.GetFiles(dir, "*.HRD");
			Array.Sort(files);
			foreach (string f in files)
			{
				if (File.Exists(Path.ChangeExtension(f, ".XML"))) return new Herd(f);
			}
			return null;
		}

		/// <summary>
		/// Fetches the herd from the server into Services.dirName and opens it.
		/// </summary>
		public static Herd refresh(string serverUrl)
		{
			XmlRpcRequest req = new XmlRpcRequest();
			req.MethodName = "dc305.getTables";
			// the same parameters as the network test's ParsesOverhead
			ArrayList parameters = new ArrayList();
			parameters.Add("!");
			ArrayList sdCardsArr = new ArrayList();
			sdCardsArr.Add("");
			string sd = StorageCard.getFirstCardID();
			if (sd != "") sdCardsArr.Add(sd);
			sd = StorageCard.getSecondCardID();
			if (sd != "") sdCardsArr.Add(sd);
			parameters.Add(sdCardsArr);
			int penMask = (int)MainForm.setupProperties["PenMask"];
			if (!((bool)MainForm.setupProperties["RefreshControls"])) penMask = 0;
			parameters.Add(penMask);
			try
			{
				parameters.Add(License.getLicense().getPccId(StorageCard.getFirstCardID()));
			}
			catch (Exception) { }
			Hashtable tables = (Hashtable)call(req, serverUrl, parameters);
			Overhead fetched = new Overhead(tables);

			req.MethodName = "dc305.getFileDeflated";
			parameters = new ArrayList();
			parameters.Add(fetched.herdId + ".HRD");
			Hashtable file = (Hashtable)call(req, serverUrl, parameters);
			byte[] cows = inflate((byte[])file["content"], (int)file["inflatedSize"]);

			tables["refreshTimestamp"] = DateTime.Now;
			string dir = Services.dirName;
			Directory.CreateDirectory(dir);
			string hrd = Path.Combine(dir, fetched.herdId + ".HRD");
			string xml = Path.ChangeExtension(hrd, ".XML");
			File.WriteAllBytes(hrd, cows);
			File.Delete(xml);
			Prevayler.Transaction.xmlEnvelopeAppend(tables, xml);
			return new Herd(hrd);
		}

		static object call(XmlRpcRequest req, string url, ArrayList parameters)
		{
			XmlRpcResponse response = req.Send(url, parameters);
			if (response.IsFault) throw new XmlRpcException(response.FaultCode, response.FaultString);
			// a boolean answer means the herd server is busy
			if (response.Value is bool)
				throw new Exception("DC305 " + Translation.Translator.XL2("Busy"));
			return response.Value;
		}

		static byte[] inflate(byte[] compressed, int size)
		{
			ICSharpCode.SharpZipLib.Zip.Compression.Inflater inflater =
				new ICSharpCode.SharpZipLib.Zip.Compression.Inflater(true);
			inflater.SetInput(compressed);
			byte[] result = new byte[size];
			int n = 0;
			while (n < size && !inflater.IsFinished)
			{
				int got = inflater.Inflate(result, n, size - n);
				if (got == 0) break;
				n += got;
			}
			if (n != size) throw new Exception(Translation.Translator.XL2("Incomplete herd file"));
			return result;
		}

		public string getFileName()
		{
			return fileName;
		}

		CowRecord read(int block)
		{
			byte[] bytes = new byte[overhead.blockSize];
			batch.Seek((long)block * overhead.blockSize, SeekOrigin.Begin);
			int n = 0;
			while (n < bytes.Length)
			{
				int got = batch.Read(bytes, n, bytes.Length - n);
				if (got == 0) break;
				n += got;
			}
			return new CowRecord(overhead, bytes);
		}

		/// <summary>
		/// Throws CowCacheException when the herd has no such cow.
		/// </summary>
		public CowRecord getCow(string shortId)
		{
			bool wasOpen = batch != null;
			if (!wasOpen) batchOpen();
			try
			{
				return batchGetCow(shortId, overhead.blockSize);
			}
			finally
			{
				if (!wasOpen) batchClose();
			}
		}

		/// <summary>
		/// null when the herd has no such cow.
		/// </summary>
		public CowRecord getCowFromId(int id)
		{
			if (!blocks.ContainsKey(id.ToString())) return null;
			return getCow(id.ToString());
		}

		public string getIdFromEid(string eid)
		{
			return (string)eids[eid];
		}

		public void batchOpen()
		{
			batch = new FileStream(fileName, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
		}

		/// <summary>
		/// Inside batchOpen/batchClose. Throws CowCacheException for a cow the herd does not hold.
		/// </summary>
		public CowRecord batchGetCow(string id, int blockSize)
		{
			string key = id.Trim();
			uint n;
			if (UInt32.TryParse(key, out n)) key = n.ToString();	// "0101" is cow 101
			object block = blocks[key];
			if (block == null) throw new CowCacheException(Translation.Translator.XL2("Cow not in herd") + ": " + id);
			return read((int)block);
		}

		public void batchClose()
		{
			if (batch != null) batch.Close();
			batch = null;
		}

		string herdFolder()
		{
			return Path.Combine(Path.GetDirectoryName(fileName), overhead.herdId);
		}

		/// <summary>
		/// Appends "time,id,method" to the herd's SCANLOG.TXT.
		/// </summary>
		public void logCow(string scMethod, int id)
		{
			Directory.CreateDirectory(herdFolder());
			File.AppendAllText(Path.Combine(herdFolder(), "SCANLOG.TXT"),
				DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "," + id + "," + scMethod + "\r\n");
		}

		/// <summary>
		/// RFID: a tag given to a cow on this device (a NewCow); zapCow undoes it.
		/// </summary>
		public void addEid(string eid, string id)
		{
			eids[eid] = id;
			added[eid] = id;
		}

		/// <summary>
		/// Undoes addEid for a zapped NewCow row; other rows are ignored.
		/// </summary>
		public void zapCow(string eid, string id)
		{
			if (eid != null && id != null && id.Equals(added[eid]))
			{
				added.Remove(eid);
				eids.Remove(eid);
			}
		}

		/// <summary>
		/// When something was last posted: the newest *.PST file in the herd's folder; Ticks 0 if none.
		/// </summary>
		public DateTime getLastPost()
		{
			DateTime last = new DateTime(0);
			if (!Directory.Exists(herdFolder())) return last;
			foreach (string f in Directory.GetFiles(herdFolder(), "*.PST", SearchOption.AllDirectories))
			{
				DateTime t = File.GetLastWriteTime(f);
				if (t > last) last = t;
			}
			return last;
		}
	}
}
