using System;
using System.Collections;
using System.IO;

namespace CowCardAxim
{
	/// <summary>
	/// Grid-facing list of breeding rows, the breeding counterpart of PocketTester's MilkTestModel
	/// with one side. The class name is the list name the table styles map to.
	/// </summary>
	public class BreedingGridModel : System.Collections.IList
	{
		public delegate void refreshPostedSetsHandler();
		public event refreshPostedSetsHandler refreshPostedSets;

		public int numberRows;
		public Breeding[] breedings = new Breeding[0];

		/// <summary>
		/// The unposted rows are kept in this file of the herd's Breedings folder.
		/// </summary>
		private static string cacheName = "Unposted.xml";

		public BreedingGridModel()
		{}

		public void setDimensions(int numberRows)
		{
			// Same dimensions keep the existing rows untouched.
			if(numberRows == this.numberRows)
				return;

			Breeding[] old = breedings;
			this.numberRows = numberRows;
			breedings = new Breeding[numberRows];
			for(int i = 0; i < numberRows; i++)
			{
				// Old rows are kept where they fit.
				if(i < old.Length)
					breedings[i] = old[i];
				else
					breedings[i] = new Breeding((i+1).ToString());
			}
		}

		public Breeding getBreeding(int index)
		{
			return breedings[index];
		}

		/// <summary>
		/// Saves the unposted rows, so they survive a restart.
		/// </summary>
		public void persist()
		{
			BreedingSet s = new BreedingSet(this);
			s.writeSet(cacheName);
		}

		public void refresh()
		{
			if(!retrievePersistedSet(numberRows))
				this.Clear();
		}

		/// <summary>
		/// Sizes the grid and reloads the saved unposted rows; true if a saved set was read. A
		/// saved set that cannot be read throws.
		/// </summary>
		public bool retrievePersistedSet(int rows)
		{
			setDimensions(rows);
			string path = Path.Combine(BreedingSet.getFolder(), cacheName);
			if(!File.Exists(path))
				return false;
			BreedingSet s = new BreedingSet(path);
			Breeding[] restored = new Breeding[numberRows];
			for(int i = 0; i < numberRows; i++)
				restored[i] = new Breeding((i+1).ToString());
			Breeding[] kept = breedings;
			breedings = restored;
			try
			{
				insertSet(s);
			}
			catch(Exception)
			{
				breedings = kept;
				throw;
			}
			return true;
		}

		/// <summary>
		/// Moves the unreadable unposted set to a time-stamped .BAK in the Breedings folder and
		/// returns where it went.
		/// </summary>
		public string archiveCorruptPersistedSet()
		{
			string path = Path.Combine(BreedingSet.getFolder(), cacheName);
			string bak = Prevayler.Transaction.getTodaysBreedingBak();
			File.Move(path, bak);
			return bak;
		}

		/// <summary>
		/// Rows go in by position, from the first row.
		/// </summary>
		public void insertSet(BreedingSet s)
		{
			for(int i = 0; i < s.ids.Count && i < numberRows; i++)
			{
				Breeding b = new Breeding((i+1).ToString());
				b.ID = s.ids[i].ToString();
				b.Sire = s.sires[i].ToString();
				b.BredCode = s.bredCodes[i].ToString();
				b.Tech = s.techs[i].ToString();
				b.Remark = s.remarks[i].ToString();
				b.ScanMethod = s.scanMethods[i].ToString();
				b.ScanDate = (DateTime)s.scanDates[i];
				b.EventDate = (DateTime)s.eventDates[i];
				breedings[i] = b;
			}
		}

		/// <summary>
		/// Writes the rows as a posted set, then empties the grid and its saved copy.
		/// </summary>
		public void postSet()
		{
			BreedingSet s = new BreedingSet(this);
			s.writeSet(BreedingSet.newFileName(BreedingSet.postedExt));
			Clear();
			persist();
			if(refreshPostedSets != null)
				refreshPostedSets();
		}

		/// <summary>
		/// Saves the rows as a zapped set; an empty grid writes nothing.
		/// </summary>
		public void zap()
		{
			BreedingSet s = new BreedingSet(this);
			if(s.Empty())
				return;
			s.writeSet(BreedingSet.newFileName(BreedingSet.zappedExt));
		}

		/// <summary>
		/// Puts a zapped set back into the grid and saves it; the set is no longer zapped.
		/// </summary>
		public void unzap(FileInfo zapfile)
		{
			BreedingSet s = new BreedingSet(zapfile.FullName);
			Clear();
			insertSet(s);
			persist();
			zapfile.Delete();
		}

		/// <summary>
		/// Every row with a cow must have a sire, and there must be a cow.
		/// </summary>
		public bool validateReadyToPost()
		{
			int cows = 0;
			for(int i = 0; i < numberRows; i++)
			{
				if(breedings[i].ID.Equals(""))
					continue;
				cows++;
				if(breedings[i].Sire.Equals(""))
					return false;
			}
			return cows > 0;
		}

		/// <summary>
		/// True when a row with a cow has no technician yet.
		/// </summary>
		public bool needsTechnicians()
		{
			for(int i = 0; i < numberRows; i++)
			{
				if(!breedings[i].ID.Equals("") && breedings[i].Tech.Equals(""))
					return true;
			}
			return false;
		}

		// The fills give the value to every row with a cow that has none yet.

		public void fillTechnician(string technician)
		{
			for(int i = 0; i < numberRows; i++)
			{
				if(!breedings[i].ID.Equals("") && breedings[i].Tech.Equals(""))
					breedings[i].Tech = technician;
			}
		}

		public void fillSire(string sire)
		{
			for(int i = 0; i < numberRows; i++)
			{
				if(!breedings[i].ID.Equals("") && breedings[i].Sire.Equals(""))
					breedings[i].Sire = sire;
			}
		}

		public void fillBreedingCode(string code)
		{
			for(int i = 0; i < numberRows; i++)
			{
				if(!breedings[i].ID.Equals("") && breedings[i].BredCode.Equals(""))
					breedings[i].BredCode = code;
			}
		}

		/// <summary>
		/// All breedings in the set get the same date.
		/// </summary>
		public void fillBreedingDate(DateTime date)
		{
			for(int i = 0; i < numberRows; i++)
			{
				if(!breedings[i].ID.Equals(""))
					breedings[i].EventDate = date;
			}
		}

		/// <summary>
		/// Inserts an empty breeding record at the row; the rows below move down and the last
		/// one drops off. The whole record moves, whichever column is selected.
		/// </summary>
		public void insert(int editingRow, string editingMappingName)
		{
			for(int i = numberRows-1; i > editingRow; i--)
			{
				breedings[i] = breedings[i-1];
				breedings[i].Row = (i+1).ToString();
			}
			breedings[editingRow] = new Breeding((editingRow+1).ToString());
		}

		/// <summary>
		/// Deletes the breeding record at the row; the rows below move up and an empty one
		/// comes in at the end.
		/// </summary>
		public void delete(int editingRow, string editingMappingName)
		{
			for(int i = editingRow; i < numberRows-1; i++)
			{
				breedings[i] = breedings[i+1];
				breedings[i].Row = (i+1).ToString();
			}
			breedings[numberRows-1] = new Breeding(numberRows.ToString());
		}

		public void Clear()
		{
			for(int i = 0; i < numberRows; i++)
				breedings[i] = new Breeding((i+1).ToString());
		}

		//IList interface methods

		public Breeding this[int index]
		{
			get{return breedings[index];}
			set{breedings[index] = value;}
		}

		object IList.this[int index]
		{
			get{return breedings[index];}
			set{breedings[index] = (Breeding)value;}
		}

		public int Count
		{
			get{return numberRows;}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return breedings.GetEnumerator();
		}

		public void CopyTo(Array array, int index)
		{
			breedings.CopyTo(array, index);
		}

		public int Add(object o)
		{
			throw new Exception("Not Implemented");
		}

		public bool Contains(object value)
		{
			return IndexOf(value) >= 0;
		}

		public int IndexOf(object value)
		{
			return Array.IndexOf(breedings, value);
		}

		public void Insert(int index, object value)
		{
			throw new Exception("Not Implemented");
		}

		public void Remove(object value)
		{
			throw new Exception("Not Implemented");
		}

		public void RemoveAt(int index)
		{
		}

		public bool IsFixedSize
		{
			get{return true;}
		}

		public bool IsReadOnly
		{
			get{return false;}
		}

		public bool IsSynchronized
		{
			get{return false;}
		}

		public object SyncRoot
		{
			get{return this;}
		}
	}
}
