/*
 * Wraps one worklist file on disk, holding its path plus the title and cow counts that load reads
 * through WorklistUtils. Post swaps in the path that PostWorklist returns, and the file extension
 * then decides whether the file reads as open (.WRK) or posted (.PST). The display properties
 * build list text from these fields.
 */
using System;
using System.Windows.Forms;

namespace CowCardAxim
{
	public class CommandFile
	{
		public String title;
		public String fullName;
		public String fileName;

		/// <summary>
		/// -1 means not yet loaded; Progress shows "loading..." until load sets doneCows to zero or
		/// more.
		/// </summary>
		private int totalCows = -1, doneCows = -1;
		
		public CommandFile(String fullName)
		{
			this.fullName = fullName;
			this.fileName = new System.IO.FileInfo(fullName).Name;
		}

		
		public void load()
		{
			try 
			{
				WorklistInfo wi = WorklistUtils.GetWorklistInfo(this.fullName);
				totalCows = wi.TotalCows;
				doneCows = wi.DoneCows;
				title = wi.Title;
				
			}
			catch (Exception e) 
			{
				String file = CommandName;
				// Any failure becomes one translated message naming the command to test from the
				// DC305 command line.
				throw new Exception((Translation.Translator.XL2("Invalid Command") + " " + e.Message + "," + Translation.Translator.XL2("try testing") + " " + file + " " + Translation.Translator.XL2("from DC305 command line.")));
			}
		}
		
		public void Post()
		{
			// fileName must be refreshed too, since isPosted and isPostable read only it.
			fullName = WorklistUtils.PostWorklist(fullName);
			fileName = new System.IO.FileInfo(fullName).Name;
		}
		
		public void Delete()
		{
			System.IO.File.Delete(fullName);
		}
		
		public String PathName
		{
			get
			{
				return fullName;
			}
		}
		
		public String Filename
		{
			get
			{
				if (fileName != null)
				{
					return fileName;
				}
				return "";
			}
			set
			{
			}
		}
		
		public String CommandName
		{
			get
			{
				String name = fileName;
				// Expects a dot in the name; "ABC.WRK" gives "ABC".
				name = name.Substring(0, fileName.IndexOf('.'));
				return name;
			}
			set
			{
			}
		}
		
		public String Description
		{
			get
			{
				// A null title or "-" adds nothing; any other title follows two spaces.
				return CommandName + (title == null || title.Trim().Equals("-")?"":"  "+title);
			}
			set
			{
			}
		}
		
		public String Progress
		{
			get
			{
				if (isPosted())
				{
					return "POSTED";
				}
				else
				{
					if (doneCows >= 0)
					{
						return doneCows + " " + Translation.Translator.XL2("of") + " " + totalCows;
					}
					else
					{
						return "loading...";
					}
				}
			}
			set
			{
			}
		}
		
		private String state()
		{
			if (isPostable())
				return "Open";
			else
			{
				if (isPosted())
				{
					return "Posted";
				}
				else
				{
					return "Closed";
				}
			}
		}
		
		public String DisplayTitle
		{
			get
			{
				if ((title == null) || (title.Equals("")))
				{
					return fileName;
				}
				else
				{
					// Pads the name to 13 characters and the status to 10: "A.WRK" gets 8 spaces,
					// "(3/10)" gets 4; longer values get one.
					String status = '(' + doneCows.ToString() + "/" + totalCows.ToString() + ')';
					String filler1 = " ";
					for (int i = fileName.Length; i < 12; i++)
						filler1 += " ";
					String filler2 = " ";
					for (int i = status.Length; i < 9; i++)
						filler2 += " ";
					return fileName + filler1 + status + filler2 + title;
				}
			}
		}
		public override String ToString()
		{
			return this.DisplayTitle;
		}
		
		public bool isPostable()
		{
			return this.fileName.ToUpper().EndsWith(".WRK");
		}
		public bool isPosted()
		{
			return this.fileName.ToUpper().EndsWith(".PST");
		}
	}
}
