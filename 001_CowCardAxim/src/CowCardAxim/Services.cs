using System;
using System.IO;

namespace CowCardAxim
{
	/// <summary>
	/// Where the forms find the herd and its folder.
	/// </summary>
	public class Services
	{
		static Herd noCard;

		/// <summary>
		/// The herd of the running CowCard (MainForm.instance.cowCard.herd): one object; setting it sets both.
		/// </summary>
		public static Herd herd
		{
			get
			{
				Herd h = null;
				if (MainForm.instance != null && MainForm.instance.cowCard != null) h = MainForm.instance.cowCard.herd;
				return h != null ? h : noCard;
			}
			set
			{
				noCard = value;
				if (MainForm.instance != null && MainForm.instance.cowCard != null) MainForm.instance.cowCard.herd = value;
			}
		}

		/// <summary>
		/// The folder of the herd file; with no herd open, env COWCARD_DATA_DIR or "CowCard" beside the program.
		/// </summary>
		public static string dirName
		{
			get
			{
				if (herd != null) return Path.GetDirectoryName(herd.getFileName());
				string dir = Environment.GetEnvironmentVariable("COWCARD_DATA_DIR");
				if (dir == null || dir.Length == 0) dir = Path.Combine(NativeMethods.programFolder(), "CowCard");
				return Path.GetFullPath(dir);
			}
		}

		public static string dataLocation
		{
			get { return dirName; }
		}

		public static string[] getTransactions()
		{
			return Prevayler.Transaction.getTransactions();
		}

		// The edition: this build is the plain CowCard, none of the special editions.
		public static string getTitle()
		{
			return "Pocket CowCard";
		}

		public static bool isTraveller()
		{
			return false;
		}

		public static bool isPCCPro()
		{
			return false;
		}

		public static bool isPocketBreeder()
		{
			return false;
		}

		public static bool isPocketTrimmer()
		{
			return false;
		}
	}
}
