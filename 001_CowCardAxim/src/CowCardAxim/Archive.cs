using System;
using System.Collections;
using System.IO;
using BRINENOR;

namespace CowCardAxim
{
	/// <summary>
	/// The storage card's copy of the herd's folder, <card>\CowCard.BAK\<herdId> (Transaction writes its
	/// Transactions and Batch mirrors there too).
	/// </summary>
	public class Archive
	{
		static string mirror()
		{
			return NativeMethods.hostPath(StorageCard.getFirstCardInfo()[0] + "\\CowCard.BAK\\" + Services.herd.overhead.herdId);
		}

		public static bool isArchived()
		{
			return Directory.Exists(mirror());
		}

		/// <summary>
		/// Copies the herd's folder onto the card, over what is there.
		/// </summary>
		public static void archive()
		{
			string herdDir = Path.Combine(Services.dirName, Services.herd.overhead.herdId);
			copy(new DirectoryInfo(herdDir), mirror());
		}

		static void copy(DirectoryInfo from, string to)
		{
			Directory.CreateDirectory(to);
			if (!from.Exists) return;
			foreach (FileInfo f in from.GetFiles())
				f.CopyTo(Path.Combine(to, f.Name), true);
			foreach (DirectoryInfo d in from.GetDirectories())
				copy(d, Path.Combine(to, d.Name));
		}

		/// <summary>
		/// Appends the entry just appended to the list file listPath to the card's copy of that list
		/// (the card gets the whole file when it has no copy yet). A card failure never stops the caller.
		/// </summary>
		public static void updateCowCardFile(ArrayList entry, string listPath)
		{
			try
			{
				if (!StorageCard.isInstalled()) return;
				string local = NativeMethods.hostPath(listPath);
				string dir = Path.Combine(mirror(), Path.GetFileName(Path.GetDirectoryName(local)));
				string card = Path.Combine(dir, Path.GetFileName(local));
				if (File.Exists(card))
					Nwc.XmlRpc.ObjectSerializer.xmlEnvelopeAppend(entry, card);
				else
				{
					Directory.CreateDirectory(dir);
					File.Copy(local, card);
				}
			}
			catch (Exception) { }
		}
	}
}
