using System;
using System.Collections;
using System.IO;
using Nwc.XmlRpc;
using CowCardAxim;

namespace PocketTester
{
	/// <summary>
	/// One parlour side of rows (a turn), and the store of one herd on the storage card:
	/// \(card)\PocketTesterData holds the legacy herd (no herd code) and the remembered herd
	/// choice, and a folder per herd code below it holds that herd's files:
	///   cowlist.csv         master list (header line, then one Cow per line)
	///   Turn(side).cache    unfinished turn of a side
	///   (time)-s(side).post posted turn, not yet delivered; .dlv once delivered
	///   (time)-s(side).zap  zapped turn
	///   errors.log          validation errors, "cow,remark" per line
	///   sample.cache, pen.cache  next sample number, last pen
	/// Everything but *.post is archived on delivery; all but cowlist.csv and *.cache is then
	/// deleted. Turn files hold the public lists in ObjectSerializer's format.
	/// </summary>
	public class Turn
	{
		public const string LEGACY_HERD = "(no herd code)";
		public static string herdcode = null;
		public static DateTime refreshDate = DateTime.MinValue;

		private const string HERD_FILE = "herd.cache";
		private const string MASTER_LIST = "cowlist.csv";
		private const string ERROR_LOG = "errors.log";
		private const string POSTED = ".post";
		private const string DELIVERED = ".dlv";
		private const string ZAPPED = ".zap";

		public ArrayList stalls = new ArrayList();
		public ArrayList cows = new ArrayList();
		public ArrayList testWeights = new ArrayList();
		public ArrayList samples = new ArrayList();
		public ArrayList pens = new ArrayList();
		public ArrayList timestamps = new ArrayList();
		public ArrayList events = new ArrayList();
		public ArrayList sickCodes = new ArrayList();
		public ArrayList milkings = new ArrayList();

		private int side = 0;

		public Turn(string fullPath)
		{
			ObjectSerializer.xmlDeserializePublicFields(this, fullPath);
		}

		public Turn(MilkTestModel m, int side)
		{
			this.side = side;
			for (int i = 0; i < m.getNumberStalls(); i++)
			{
				StallTurn s = m.getStallTurn(side, i);
				stalls.Add(s.Stall + "");
				cows.Add(s.Cow + "");
				testWeights.Add(s.Weight + "");
				samples.Add(s.Sample + "");
				pens.Add(s.Pen + "");
				timestamps.Add(s.timestamp + "");
				events.Add(s.eventRemark + "");
				sickCodes.Add(s.SickCode + "");
				milkings.Add(m.milking.ToString());
			}
		}

		#region turn

		public bool Empty()
		{
			for (int i = 0; i < cows.Count; i++)
			{
				if ((cows[i] + "" + testWeights[i] + samples[i] + sickCodes[i]).Length > 0)
					return false;
			}
			return true;
		}

		public bool hasData()
		{
			return !Empty();
		}

		public void setSide(int side)
		{
			this.side = side;
		}

		public int getSide()
		{
			return side;
		}

		public void write(string fileName)
		{
			ObjectSerializer.xmlSerializePublicFields(this, new FileInfo(Path.Combine(herdDir(), fileName)));
		}

		/// <summary>
		/// Writes the turn as a new posted turn named by the time, e.g. 20240101_08_30_15-s1.post,
		/// a second later when that name is taken.
		/// </summary>
		public void post()
		{
			DateTime time = DateTime.Now;
			string name;
			do
			{
				name = time.ToString("yyyyMMdd_HH_mm_ss") + "-s" + (side + 1);
				time = time.AddSeconds(1);
			}
			while (File.Exists(herdFile(name + POSTED)) || File.Exists(herdFile(name + DELIVERED)));
			write(name + POSTED);
		}

		/// <summary>
		/// The server cannot take empty strings: each "" becomes a single blank.
		/// </summary>
		public void fixEmptyStringsForDelphi()
		{
			ArrayList[] lists = { stalls, cows, testWeights, samples, pens, timestamps, events, sickCodes, milkings };
			foreach (ArrayList list in lists)
				for (int i = 0; i < list.Count; i++)
					if (list[i] == null || "".Equals(list[i])) list[i] = " ";
		}

		#endregion

		#region herd store

		private static string rootDir()
		{
			string card = BRINENOR.StorageCard.getSDCardDir();
			return NativeMethods.hostPath((card.StartsWith(@"\") ? "" : @"\") + card + @"\PocketTesterData");
		}

		private static string herdDir()
		{
			return herdcode == null ? rootDir() : Path.Combine(rootDir(), herdcode);
		}

		private static string herdFile(string name)
		{
			return Path.Combine(herdDir(), name);
		}

		/// <summary>
		/// Creates the folders, taking up the herd chosen last time.
		/// </summary>
		public static void mkdirs()
		{
			Directory.CreateDirectory(rootDir());
			string remembered = Path.Combine(rootDir(), HERD_FILE);
			if (File.Exists(remembered))
			{
				string code = File.ReadAllText(remembered).Trim();
				herdcode = code.Length == 0 ? null : code;
			}
			Directory.CreateDirectory(herdDir());
		}

		public static void setHerdcode(string code)
		{
			herdcode = code;
			Directory.CreateDirectory(rootDir());
			File.WriteAllText(Path.Combine(rootDir(), HERD_FILE), code == null ? "" : code);
			Directory.CreateDirectory(herdDir());
		}

		/// <summary>
		/// The herd folders, and LEGACY_HERD when the card holds data of the legacy herd.
		/// </summary>
		public static string[] getHerds()
		{
			ArrayList herds = new ArrayList();
			DirectoryInfo root = new DirectoryInfo(rootDir());
			if (root.Exists)
			{
				foreach (DirectoryInfo di in root.GetDirectories())
					herds.Add(di.Name);
				herds.Sort();
				if (File.Exists(Path.Combine(root.FullName, MASTER_LIST)) || root.GetFiles("*" + POSTED).Length > 0 || root.GetFiles("*" + ZAPPED).Length > 0)
					herds.Add(LEGACY_HERD);
			}
			return (string[])herds.ToArray(typeof(string));
		}

		/// <summary>
		/// PocketTester files left in \My Documents by versions that kept no data on the card.
		/// </summary>
		public static bool hasMyDocumentsData()
		{
			DirectoryInfo myDocs = new DirectoryInfo(NativeMethods.hostPath(@"\My Documents"));
			return myDocs.Exists && (File.Exists(Path.Combine(myDocs.FullName, MASTER_LIST)) || myDocs.GetFiles("Turn?.*").Length > 0);
		}

		public static bool hasMasterList()
		{
			return File.Exists(herdFile(MASTER_LIST));
		}

		public static FileInfo getMasterList()
		{
			return new FileInfo(herdFile(MASTER_LIST));
		}

		public static void writeMasterList(ArrayList cows)
		{
			StreamWriter writer = new StreamWriter(herdFile(MASTER_LIST));
			try
			{
				writer.Write("id,pen,lact,dry,eids,lastWeight,flag\r\n");
				foreach (Cow cow in cows)
					writer.Write(cow.ToString());
			}
			finally
			{
				writer.Close();
			}
			refreshDate = DateTime.Now;
		}

		public static string getNextSample()
		{
			return readValue("sample.cache");
		}

		public static void setNextSample(string sample)
		{
			File.WriteAllText(herdFile("sample.cache"), sample);
		}

		public static string getLastPen()
		{
			return readValue("pen.cache");
		}

		public static void setLastPen(string pen)
		{
			File.WriteAllText(herdFile("pen.cache"), pen);
		}

		private static string readValue(string name)
		{
			return File.Exists(herdFile(name)) ? File.ReadAllText(herdFile(name)).Trim() : "";
		}

		/// <summary>
		/// Full paths of the herd's files matching a pattern such as "Turn?.cache".
		/// </summary>
		public static string[] GetFiles(string pattern)
		{
			return Directory.GetFiles(herdDir(), pattern);
		}

		public static void delete(string name)
		{
			File.Delete(herdFile(name));
		}

		public static void delete(FileInfo file)
		{
			file.Delete();
		}

		private static FileInfo[] getSortedFiles(string extension)
		{
			FileInfo[] files = new DirectoryInfo(herdDir()).GetFiles("*" + extension);
			Array.Sort(files, delegate(FileInfo a, FileInfo b) { return String.CompareOrdinal(a.Name, b.Name); });
			return files;
		}

		/// <summary>
		/// Posted turns not yet delivered, oldest first.
		/// </summary>
		public static FileInfo[] getPostedFiles()
		{
			return getSortedFiles(POSTED);
		}

		public static PostInfo[] getPostedList()
		{
			return PostInfo.toArray(getPostedFiles());
		}

		public static FileInfo[] getZappedFiles()
		{
			return getSortedFiles(ZAPPED);
		}

		public static PostInfo[] getZappedList()
		{
			return PostInfo.toArray(getZappedFiles());
		}

		public static void markAsDelivered(FileInfo posted)
		{
			string delivered = Path.ChangeExtension(posted.FullName, DELIVERED);
			File.Delete(delivered);
			posted.MoveTo(delivered);
		}

		/// <summary>
		/// The herd's files to upload after a delivery: all but the undelivered posted turns.
		/// </summary>
		public static ArrayList getFilesToArchive()
		{
			ArrayList files = new ArrayList();
			foreach (FileInfo file in new DirectoryInfo(herdDir()).GetFiles())
				if (!file.Name.EndsWith(POSTED)) files.Add(file);
			return files;
		}

		#endregion

		#region validation log

		public class ValidationError
		{
			private string cow, remark;

			public ValidationError(string cow, string remark)
			{
				this.cow = cow;
				this.remark = remark;
			}

			public string Cow
			{
				get { return cow; }
			}

			public string Remark
			{
				get { return remark; }
			}
		}

		public static void logValidationError(string cow, string remark)
		{
			File.AppendAllText(herdFile(ERROR_LOG), cow + "," + remark + "\r\n");
		}

		public static ArrayList getValidationErrorsList()
		{
			ArrayList list = new ArrayList();
			if (File.Exists(herdFile(ERROR_LOG)))
				foreach (string line in File.ReadAllLines(herdFile(ERROR_LOG)))
				{
					int comma = line.IndexOf(',');
					if (comma >= 0) list.Add(new ValidationError(line.Substring(0, comma), line.Substring(comma + 1)));
				}
			return list;
		}

		public static void resetValidationLog()
		{
			File.Delete(herdFile(ERROR_LOG));
		}

		#endregion
	}
}
