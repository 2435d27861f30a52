/*
 * Wraps each file's name in a PostInfo, where the TimeStamp property reads and writes that name;
 * toArray builds one PostInfo per file, in the given order.
 */
using System.IO;

namespace PocketTester
{
	/// <summary>
	/// Summary description for PostInfo.
	/// </summary>
	public class PostInfo
	{
		public string TimeStamp
		{
			get{ return name; }
			set{ name = value;}
		}
		private string name = "Error";
		public PostInfo(FileInfo fi)
		{
			name = fi.Name;
		}

		public static PostInfo[] toArray(FileInfo[] files)
		{
			int length = files.GetLength(0);
			PostInfo[] infos = new PostInfo[length];
			for(int i = 0; i < length; i++)
				infos[i] = new PostInfo(files[i]);
		
			return infos;
		}
	}
}
