using System;
using System.Collections;
using System.IO;

namespace CowCardAxim
{
	/// <summary>
	/// What a command list file holds: its cows, how many are done, and its title.
	/// </summary>
	public class WorklistInfo
	{
		public int TotalCows;
		public int DoneCows;
		public string Title;
	}

	/// <summary>
	/// Command list files (Lists\*.XML|*.WRK|*.PST) are ObjectSerializer envelopes: element 0 is
	/// a Hashtable with "cows" (the ids) and "title"; every later element is a selection, replayed
	/// in file order.
	/// </summary>
	public class WorklistUtils
	{
		/// <summary>
		/// Replays the selections of a list (element 0 skipped) and returns cow id -> done. A bare
		/// Int32 toggles that cow; an ArrayList [id, time, pen, scan method, done] sets her done
		/// flag as it was stored. Numeric ids are keyed as Int32, as PenTree keys them.
		/// </summary>
		public static Hashtable replay(ArrayList al)
		{
			Hashtable done = new Hashtable();
			for(int i = 1; i < al.Count; i++)
			{
				try
				{
					object o = al[i];
					if(o is Int32)
					{
						done[o] = !(done[o] is bool && (bool)done[o]);
					}
					if(o is ArrayList)
					{
						ArrayList cowInfo = (ArrayList)o;
						done[cowKey(cowInfo[0])] = (bool)cowInfo[4];
					}
				}
				catch(Exception)
				{
				}
			}
			return done;
		}

		public static object cowKey(object id)
		{
			try {return System.Convert.ToInt32(id);}
			catch(Exception) {return id;}
		}

		public static WorklistInfo GetWorklistInfo(string path)
		{
			ArrayList al = (ArrayList)Nwc.XmlRpc.ObjectSerializer.xmlEnvelopeDeserialize(path);
			Hashtable top = (Hashtable)al[0];
			ArrayList cows = (ArrayList)top["cows"];
			Hashtable done = replay(al);
			WorklistInfo wi = new WorklistInfo();
			wi.TotalCows = cows.Count;
			wi.Title = top["title"] == null ? "" : top["title"].ToString();
			Hashtable counted = new Hashtable();
			foreach(object cow in cows)
			{
				object key = cowKey(cow);
				if(done[key] is bool && (bool)done[key] && !counted.ContainsKey(key))
				{
					counted[key] = true;
					wi.DoneCows++;
				}
			}
			return wi;
		}

		/// <summary>
		/// Marks a worked list as posted by renaming .WRK to .PST; returns the new path.
		/// </summary>
		public static string PostWorklist(string path)
		{
			string posted = Path.ChangeExtension(path, ".PST");
			File.Move(path, posted);
			return posted;
		}
	}
}
