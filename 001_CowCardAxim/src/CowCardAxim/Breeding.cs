using System;

namespace CowCardAxim
{
	/// <summary>
	/// One row of the breeding grid. The grids bind by MappingName, and BreedingGrid.delete reads
	/// the same names by reflection, so every property is named as its column.
	/// </summary>
	public class Breeding
	{
		/// <summary>
		/// Item numbers shown in the Info tab as Item1..Item8; 0 means no column. Set by
		/// BreedingGridForm from overhead.breedingItems.
		/// </summary>
		public static int[] breedingItemNumbers = new int[0];

		private string row = "";
		private string id = "";
		private string sire = "";
		private string bredCode = "";
		private string tech = "";
		private string remark = "";
		private string scanMethod = "";
		private DateTime scanDate = DateTime.MinValue;
		private DateTime eventDate = DateTime.MinValue;
		private string[] items = new string[]{"", "", "", "", "", "", "", ""};

		public Breeding()
		{}

		public Breeding(string row)
		{
			this.row = row;
		}

		public string Row
		{
			get{return row;}
			set{row = value;}
		}

		/// <summary>
		/// Setting the id also reads the cow's breeding items for the Info tab; a cow not in the
		/// herd leaves them empty.
		/// </summary>
		public string ID
		{
			get{return id;}
			set
			{
				id = value;
				for(int k = 0; k < items.Length; k++)
					items[k] = "";
				try
				{
					if(id.Equals(""))
						return;
					CowRecord cow = Services.herd.getCowFromId(int.Parse(id));
					if(cow == null)
						return;
					for(int k = 0; k < items.Length && k < breedingItemNumbers.Length; k++)
					{
						if(breedingItemNumbers[k] > 0)
							items[k] = cow.getItemAsString(breedingItemNumbers[k]);
					}
				}
				catch(Exception)
				{
				}
			}
		}

		public string Sire
		{
			get{return sire;}
			set{sire = value;}
		}

		public string BredCode
		{
			get{return bredCode;}
			set{bredCode = value;}
		}

		public string Tech
		{
			get{return tech;}
			set{tech = value;}
		}

		/// <summary>
		/// "Add" marks a cow the user accepted although she is not in the herd.
		/// </summary>
		public string Remark
		{
			get{return remark;}
			set{remark = value;}
		}

		/// <summary>
		/// "T" tapped in, "R" read by RFID.
		/// </summary>
		public string ScanMethod
		{
			get{return scanMethod;}
			set{scanMethod = value;}
		}

		public DateTime ScanDate
		{
			get{return scanDate;}
			set{scanDate = value;}
		}

		/// <summary>
		/// The breeding date given when the set is posted.
		/// </summary>
		public DateTime EventDate
		{
			get{return eventDate;}
			set{eventDate = value;}
		}

		public string Item1 { get{return items[0];} set{items[0] = value;} }
		public string Item2 { get{return items[1];} set{items[1] = value;} }
		public string Item3 { get{return items[2];} set{items[2] = value;} }
		public string Item4 { get{return items[3];} set{items[3] = value;} }
		public string Item5 { get{return items[4];} set{items[4] = value;} }
		public string Item6 { get{return items[5];} set{items[5] = value;} }
		public string Item7 { get{return items[6];} set{items[6] = value;} }
		public string Item8 { get{return items[7];} set{items[7] = value;} }
	}
}
