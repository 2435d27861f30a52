using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using CowCardAxim;

namespace BRINENOR
{
	/// <summary>
	/// The storage card. On this host it is a folder: env STORAGE_CARD_DIR, else
	/// "Storage Card" beside the program; it is created when first asked for.
	/// </summary>
	public class StorageCard
	{
		internal static string folder()
		{
			string dir = Environment.GetEnvironmentVariable("STORAGE_CARD_DIR");
			if (dir == null || dir.Length == 0)
				dir = Path.Combine(NativeMethods.programFolder(), "Storage Card");
			dir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar);
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static bool isInstalled()
		{
			return Directory.Exists(folder());
		}

		/// <summary>
		/// The card's folder name without a leading "\" (callers add it), as on the device.
		/// </summary>
		public static string getSDCardDir()
		{
			return Path.GetFileName(folder());
		}

		public static string getFirstCardID()
		{
			string id = Environment.GetEnvironmentVariable("STORAGE_CARD_ID");
			if (id != null && id.Length > 0) return id;
			string dir = folder();
			string idFile = Path.Combine(dir, "cardid.txt");
			if (File.Exists(idFile))
			{
				id = File.ReadAllText(idFile).Trim();
				if (id.Length > 0) return id;
			}
			byte[] digest = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(dir));
			return BitConverter.ToString(digest, 0, 4).Replace("-", "");
		}

		public static string getSecondCardID()
		{
			return "";
		}

		/// <summary>
		/// [0] is the card's folder name (no leading "\"), [1] its id.
		/// </summary>
		public static string[] getFirstCardInfo()
		{
			return new string[] { getSDCardDir(), getFirstCardID() };
		}

		public static void AssertDirectory(string dirName)
		{
			Directory.CreateDirectory(NativeMethods.hostPath(dirName));
		}

		public static void AssertDirectory(DirectoryInfo di)
		{
			if (!di.Exists) di.Create();
		}
	}
}
