using System;
using System.Collections;
using System.IO;
using Nwc.XmlRpc;

namespace CowCardAxim
{
	/// <summary>
	/// A set of breedings kept in a file of the herd's Breedings folder, as parallel lists (one
	/// entry per row). Posted sets end in .BRD, zapped sets in .ZAP; the unposted grid is kept as
	/// a set too. Written and read as public fields by ObjectSerializer.
	/// </summary>
	public class BreedingSet
	{
		public const string postedExt = ".BRD";
		public const string zappedExt = ".ZAP";

		public ArrayList ids = new ArrayList();
		public ArrayList sires = new ArrayList();
		public ArrayList bredCodes = new ArrayList();
		public ArrayList techs = new ArrayList();
		public ArrayList remarks = new ArrayList();
		public ArrayList scanMethods = new ArrayList();
		public ArrayList scanDates = new ArrayList();
		public ArrayList eventDates = new ArrayList();

		private string path;

		/// <summary>
		/// Reads a set file; a file that is not a set throws.
		/// </summary>
		public BreedingSet(string path)
		{
			this.path = path;
			ObjectSerializer.xmlDeserializePublicFields(this, path);
			int n = ids.Count;
			if(sires.Count != n || bredCodes.Count != n || techs.Count != n || remarks.Count != n
				|| scanMethods.Count != n || scanDates.Count != n || eventDates.Count != n)
				throw new Exception("Invalid breeding set " + path);
		}

		/// <summary>
		/// The model's rows up to the last one holding a cow, empty rows between them included.
		/// </summary>
		public BreedingSet(BreedingGridModel model)
		{
			int last = -1;
			for(int i = 0; i < model.Count; i++)
			{
				if(!model.getBreeding(i).ID.Equals(""))
					last = i;
			}
			for(int i = 0; i <= last; i++)
			{
				Breeding b = model.getBreeding(i);
				ids.Add(b.ID);
				sires.Add(b.Sire);
				bredCodes.Add(b.BredCode);
				techs.Add(b.Tech);
				remarks.Add(b.Remark);
				scanMethods.Add(b.ScanMethod);
				scanDates.Add(b.ScanDate);
				eventDates.Add(b.EventDate);
			}
		}

		public bool Empty()
		{
			return ids.Count == 0;
		}

		/// <summary>
		/// Writes the set under the name in the Breedings folder.
		/// </summary>
		public void writeSet(string fileName)
		{
			path = Path.Combine(getFolder(), fileName);
			ObjectSerializer.xmlSerializePublicFields(this, new FileInfo(path));
		}

		/// <summary>
		/// Moves a posted set file to the zapped sets.
		/// </summary>
		public void zap(FileInfo posted)
		{
			string name = Path.GetFileNameWithoutExtension(posted.Name);
			string target = Path.Combine(getFolder(), name + zappedExt);
			if(File.Exists(target))
				target = Path.Combine(getFolder(), newFileName(zappedExt));
			File.Move(posted.FullName, target);
			path = target;
		}

		/// <summary>
		/// Deletes the set's own file.
		/// </summary>
		public void Delete()
		{
			File.Delete(path);
		}

		public static FileInfo[] getPostedFiles()
		{
			return getFiles("*" + postedExt);
		}

		public static FileInfo[] getZappedFiles()
		{
			return getFiles("*" + zappedExt);
		}

		/// <summary>
		/// Sorted by name, which starts with the time the set was made.
		/// </summary>
		private static FileInfo[] getFiles(string pattern)
		{
			FileInfo[] files = new DirectoryInfo(getFolder()).GetFiles(pattern);
			Array.Sort(files, new NameComparer());
			return files;
		}

		private class NameComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return String.CompareOrdinal(((FileInfo)x).Name, ((FileInfo)y).Name);
			}
		}

		/// <summary>
		/// The herd's Breedings folder, made when missing.
		/// </summary>
		public static string getFolder()
		{
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(Services.dirName + "\\" + Services.herd.overhead.herdId + "\\Breedings"));
			BRINENOR.StorageCard.AssertDirectory(di);
			return di.FullName;
		}

		/// <summary>
		/// A new name from the current time, not yet used in the folder.
		/// </summary>
		public static string newFileName(string ext)
		{
			string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
			string name = stamp + ext;
			for(int i = 1; File.Exists(Path.Combine(getFolder(), name)); i++)
				name = stamp + "_" + i + ext;
			return name;
		}
	}
}
