using System;
using System.Collections;
using System.IO;
using System.Data;

namespace PocketTester
{
	/// <summary>
	/// Grid-facing list over a sides-by-stalls array; indexing and Count always refer to the
	/// selected side only, so every IList call sees numberStalls rows of that side.
	/// </summary>
	public class MilkTestModel : System.Collections.IList
	{
		public delegate void refreshPostedTurnsHandler();
		public delegate void refreshZappedTurnsHandler();
		public delegate void refreshValidationErrorsHandler();
		public event refreshPostedTurnsHandler refreshPostedTurns;
		public event refreshZappedTurnsHandler refreshZappedTurns;
		public event refreshValidationErrorsHandler refreshValidationErrors;

		private int selectedSide = 0;
		public int numberSides;
		public int numberStalls;
		public StallTurn[][] stalls;
		private bool samplesOnly = false;
		public byte milking = 1;
		private static TimeSpan Secs30 = new TimeSpan(0, 0, 0, 30);

		public string lastPen = "";
		public string nextSample = "";

		private static string cacheName = "Turn";
		private static string cacheExt = ".cache";
		private static string cacheExt_old = ".dat";

		private DateTime lastPersisted = DateTime.Now;

		/// <summary>
		/// An empty model; setDimensions gives it its sides and stalls.
		/// </summary>
		public MilkTestModel()
		{}

		public MilkTestModel(int numberSides, int numberStalls)
		{
			setDimensions(numberSides, numberStalls);
		}
			
		public bool isSamplesOnly()
		{
			return samplesOnly;
		}

		public void setSamplesOnly(bool newValue)
		{
			samplesOnly = newValue;
		}

		public void setDimensions(int numberSides, int numberStalls)
		{
			// Same dimensions keep the existing array and its stall labels untouched.
			if(numberSides == this.numberSides && numberStalls == this.numberStalls)
				return;

			this.numberSides = numberSides;
			this.numberStalls = numberStalls;
			StallTurn[][] oldTurns = stalls;
			//No fudging here... do it proper with nested loops
			stalls = new StallTurn[numberSides][];
			for(int i = 0; i < numberSides; i++)
			{
				stalls[i] = new StallTurn[numberStalls];
				for(int j = 0; j < numberStalls; j++)
				{
					// Default label numbers stalls across sides in sequence, e.g. 2 sides of 10
					// stalls give side 1 stalls 11 to 20.
					StallTurn newStall = new StallTurn((j+i*numberStalls+1).ToString(), "", "", "", "", "", "", "");
					if(oldTurns == null)
					{
						stalls[i][j] = newStall;
					}
					else
					{
						// Old rows are kept where they fit; when the array grows, the out-of-range
						// read throws and that slot gets a fresh row.
						try
						{
							stalls[i][j] = oldTurns[i][j];
							// A kept row is relabelled, so old stall numbers never survive a
							// resize.
							stalls[i][j].Stall = newStall.Stall;
						}
						catch(Exception)
						{
							stalls[i][j] = newStall;
						}
					}
				}
			}
			// A side past the new last side is gone: the selection wraps to side 0.
			setSelectedSide(selectedSide);
		}

		public void logValidationError(string cowid, string remark)
		{
			Turn.logValidationError(cowid, remark);
			if(refreshValidationErrors != null) refreshValidationErrors();
		}

		public void zap()
		{
			// global zap on both sides at same time
			string prefix = DateTime.Now.ToString("yyyyMMdd_HH_mm_ss");
			for(int i = 0; i < numberSides; i++)
				zap(i, prefix);

			if(refreshZappedTurns != null) refreshZappedTurns();
		}

		public void zap(int side)
		{
			zap(side, DateTime.Now.ToString("yyyyMMdd_HH_mm_ss"));
			if(refreshZappedTurns != null) refreshZappedTurns();
		}

		public void zap(int side, string prefix)
		{
			Turn t = new Turn(this, side);
			
			// Empty sides write no file.
			if(t.Empty())
				return;

			// Side is written one-based, e.g. side 0 becomes "-s1.zap".
			string fileName = prefix + "-s" + (side+1).ToString() + ".zap";
			t.write(fileName);			
		}

		public void unzap(int side, FileInfo zapfile)
		{
			Turn t = new Turn(zapfile.FullName);
			t.setSide(side);
			insertTurn(t);
			// Restored data is written to the cache straight away so it survives a restart.
			persistSide(side);
		}

		public int getNumberStalls()
		{
			return this.numberStalls;
		}

		public int getSelectedSide()
		{
			return selectedSide;
		}
		
		public void setSelectedSide(int side)
		{
			selectedSide = side;
			// Any index past the last side wraps to side 0, which lets cycleNextTurn loop.
			if(selectedSide >= numberSides)
				selectedSide = 0;
		}

		public void setNumberSides(int sides)
		{
			numberSides = sides;
		}

		public void cycleNextTurn()
		{
			this.setSelectedSide(selectedSide+1);
		}

		public int getNumberSides()
		{
			return this.numberSides;
		}
	
		/// <summary>
		/// increment the sample numbers from the given row forward
		/// </summary>
		/// <param name="rowid">first row to receive new sample number</param>
		/// <param name="startValue">first sample number</param>
		public void incrementSamplesFrom(int rowid, string startValue)
		{
			try
			{
				int newSample = int.Parse(startValue);
				// Counts from rowid to the last row of the selected side, filled or empty; a
				// non-numeric start leaves rows unchanged.
				for(int i = rowid; i < this.Count; i++)
				{
					StallTurn s = (StallTurn)this[i];
					s.Sample = (newSample).ToString();
					newSample++;
					nextSample = newSample.ToString();
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Returns sample number to cow id for each assigned row, or null for an empty or
		/// non-numeric start. With assignSamplesToStalls every row is numbered, including empty
		/// stalls.
		/// </summary>
		public Hashtable setStartingSample(string startValue, bool assignSamplesToStalls, bool skipSamplingSickCows)
		{
			if(startValue == null || startValue.Equals(String.Empty))
				return null;
            
			try
			{
				Hashtable samplesIndex = new Hashtable();

				int newSample = int.Parse(startValue);
				// note that stalls 'without samples' will not receive
				// sample numbers here (only cows with weight records)
				for(int i = 0; i < this.Count; i++)
				{
					StallTurn s = (StallTurn)this[i];
					if(!assignSamplesToStalls)
					{
						if(s.Cow==null || s.Cow.Equals(String.Empty))continue;
						if(skipSamplingSickCows && s.SickCode!=null && !s.SickCode.Equals(string.Empty))continue;
					}

					s.Sample = newSample.ToString();
					if(s.Cow == null)
						samplesIndex[s.Sample] = string.Empty;
					else
						samplesIndex[s.Sample] = s.Cow;
					newSample++;
					// nextSample always holds the number after the last one given out.
					nextSample = newSample.ToString();
				}
				return samplesIndex;
			}
			catch(Exception)
			{
			}
			return null;
		}

		public int getCurrentSidePopulation()
		{
			int population = 0;
			for(int i = 0; i < numberStalls; i++)
			{
				StallTurn s = (StallTurn)this[i];
				if(s.Cow == null || s.Cow.Equals(String.Empty))continue;
				population++;
			}

			return population;
		}

		public int getCurrentSideNonSickPopulation()
		{
			int population = 0;
			for(int i = 0; i < numberStalls; i++)
			{
				StallTurn s = (StallTurn)this[i];
				if(s.Cow == null || s.Cow.Equals(String.Empty))continue;
				
				if(s.SickCode == null || s.SickCode.Equals(String.Empty) )
					population++;
			}

			return population;

		}

		/// <summary>
		/// Sets every row on the selected side and remembers the pen so cleared rows reuse it; a
		/// non-numeric value changes nothing.
		/// </summary>
		public void setPenAssignment(string penValue)
		{
			try
			{
				int newPen = int.Parse(penValue);
				for(int i = 0; i < this.Count; i++)
				{
					StallTurn s = (StallTurn)this[i];
					s.Pen = (newPen).ToString();
				}
				lastPen = newPen.ToString();
			}
			catch(Exception)
			{
			}
		}

		public void setPenAssignment(int rowid,  string pen)
		{
			try
			{
				StallTurn s = (StallTurn)this[rowid];
				s.Pen = pen.ToString();
			}
			catch(Exception)
			{
			}
		}

		public string getStartingStall()
		{
			if(stalls == null)
				return "1";

			// Only the first side's first row is read, since stall labels run on across sides.
			return stalls[0][0].Stall;
		}

		public void setStartingStall(int startingStall)
		{
			int stall = startingStall;
			for(int i = 0; i<numberSides; i++)
			{
				for(int j = 0; j < numberStalls; j++)
				{
					stalls[i][j].Stall = stall.ToString();
					stall++;
				}
			}
		}

		/// <summary>
		/// Fails on a weight without a cow, a cow without a weight (or without a sample in
		/// samples-only mode), or a side with no cows. Cow, Weight and Sample must not be null
		/// here.
		/// </summary>
		public bool validateReadyToPost()
		{
			int cowBins = 0;
			for(int i = 0; i < numberStalls; i++)
			{
				StallTurn s = (StallTurn)this[i];
				if(s.Cow.Equals(""))
				{
					//No cow in stall
					if(!s.Weight.Equals(""))
					{
						//But we have a weight
						return false;
					}
				}
				else
				{
					//Cow in stall
					cowBins++;
					//check only samples populated
					if(samplesOnly)
					{
						if(s.Sample.Equals(""))return false;
					}
					else
					{
						if(s.Weight.Equals(""))
						{
							return false;
						}
					}
				}
			}
			if(cowBins == 0)
				return false;
			return true;
		}

		public void persistClear(int clearSide)
		{
			// Both the current and the old-extension cache files go, so neither reloads later.
			Turn.delete(cacheName + clearSide.ToString() + cacheExt );
			Turn.delete(cacheName + clearSide.ToString() + cacheExt_old);
		}

		public void persist()
		{
			for(int i = 0; i < numberSides; i++)
				persistSide(i);
		}

		public void persistIfRequired()
		{
			for(int i = 0; i < numberSides; i++)
				persistSide(i, false);
		}

		public void persistSide(int side)
		{
			persistSide(side, true);
		}

		public void persistSide(int side, bool force)
		{
			Turn t = new Turn(this, side);
			string fileName = cacheName + side.ToString() + cacheExt;

			// Unforced saves skip sides with no data, keeping the last file on disk.
			if(force || t.hasData())
				t.write(fileName);
		}

		public void refresh()
		{
			// Every side is emptied first, so a side with no persisted turn holds no rows of
			// another herd.
			for(int i = 0; i < numberSides; i++)
				ClearSide(i);
			//check for persisted turns
			retrievePersistedSides(numberSides, numberStalls);

		}

		// returns true if any turns data is retrieved
		public bool retrievePersistedSides(int nSides, int nStalls)
		{
			string[] turnFiles = Turn.GetFiles(cacheName + "?" + cacheExt);
			if(turnFiles==null || turnFiles.Length==0)
			{
				// Old-extension files are read only when no current ones exist.
				turnFiles = Turn.GetFiles(cacheName + "?" + cacheExt_old);
			}
			//if the dimensions have changed, change 'em
			if(numberStalls != nStalls || numberSides != nSides)
				setDimensions(nSides,nStalls);

			if(turnFiles != null && turnFiles.Length > 0)
			{
				for(int i = 0; i < turnFiles.Length; i++)
				{
					Turn t = new Turn(turnFiles[i]);
					string fName = Path.GetFileName(turnFiles[i]);
					//the files are named Turn<side>.cache (or .dat); we want <side>
					int prefix = fName.IndexOf(cacheName);
					int postfix = fName.IndexOf(".");
					// The side index is the text between the cache name and the first dot.
					int side = int.Parse(fName.Substring(prefix + cacheName.Length , postfix - (prefix + cacheName.Length)));
					t.setSide(side);
					if(t.hasData())
						insertTurn(t);
				}
				return true;
			}
			return false;
		}

		public void insertTurn(Turn sideTurn)
		{
			// Rows go in by position i, not by stall number; the computed index is unused.
			for(int i = 0; i < sideTurn.cows.Count; i++)
			{
				int index = int.Parse(sideTurn.stalls[i].ToString())-1;
				StallTurn s = new StallTurn(sideTurn.stalls[i].ToString(),
					sideTurn.cows[i].ToString(),
					sideTurn.testWeights[i].ToString(),
					sideTurn.samples[i].ToString(),
					sideTurn.pens[i].ToString(),
					sideTurn.timestamps[i].ToString(),
                    sideTurn.events[i].ToString(),
					sideTurn.sickCodes[i].ToString()
					);
				int turnSide = sideTurn.getSide();
				// Rows beyond the current stall count, or an unknown side, are dropped silently.
				try
				{
					stalls[turnSide][i] = s;
				}
				catch(Exception)
				{
				}
			}
		}

		public void postTurn()
		{
			Turn t = new Turn(this, selectedSide);
			// Post first, then clear and delete the cache, so a failed post leaves the turn
			// recoverable; the refresh event must have a handler.
			t.post();
			ClearSide(selectedSide);
			persistClear(selectedSide);
			if(refreshPostedTurns != null) refreshPostedTurns();
		}

		public StallTurn getStallTurn(int side, int index)
		{
			return stalls[side][index];
		}

		public StallTurn getStallTurn(int index)
		{
			return stalls[selectedSide][index];
		}

		public void ClearSide(int side)
		{
			int firstStall = 1;
			//Do we want to use the existing start indices
			if(stalls != null && stalls.Length > 0)
			{
				//We have existing values, use them
				StallTurn first = stalls[side][0];
				//Use them only if they aren't empty
				if(first != null && first.Stall != null && !first.Stall.Equals(string.Empty))
				{
					// Parsed as float so a label like "5.0" still reads; the first stall label is
					// kept when the side is cleared.
					firstStall = (int)float.Parse(first.Stall);
				}
			}
			for(int j = 0; j < numberStalls; j++)
			{
				StallTurn newStall = new StallTurn((firstStall+j).ToString(), "", "", "", lastPen, "", "", "");
				stalls[side][j] = newStall;
			}
			return;
		}

		public void Clear()
		{
			int firstStall = 1;
			//Do we want to use the existing start indices
			if(stalls != null && stalls.Length > 0)
			{
				//We have existing values, use them
				StallTurn first = stalls[selectedSide][0];
				//Use them only if they aren't empty
				if(first != null && first.Stall != null && !first.Stall.Equals(string.Empty))
				{
					firstStall = (int)float.Parse(first.Stall);
				}
			}
			
			// Labels restart from the selected side's first stall across all sides, and every row
			// takes lastPen.
			stalls = new StallTurn[numberSides][];
			for(int i = 0; i < numberSides; i++)
			{
				stalls[i] = new StallTurn[numberStalls];
				for(int j = 0; j < numberStalls; j++)
				{
					StallTurn newStall = new StallTurn((j+i*numberStalls+firstStall).ToString(), "", "", "", lastPen, "", "", "");
					stalls[i][j] = newStall;
				}
			}
		}

		/// <summary>
		/// perform delete based on our current selection (selectedProperty)
		/// </summary>
		/// <param name="editingRow"></param>
		/// <param name="editingMappingName"></param>
		public void delete(int editingRow, string editingMappingName)
		{
			// Works on one column only: values of that property move up one row and the last row
			// is emptied. Moving the Cow column also moves eventRemark.
			Type t = this.stalls[0][0].GetType();
			System.Reflection.PropertyInfo p = t.GetProperty(editingMappingName);
			bool deletingCowId = editingMappingName.Equals("Cow");
			System.Reflection.FieldInfo eventRemark = t.GetField("eventRemark");
			//delete and shift rows up
			for(int i = editingRow; i < this.numberStalls-1; i++)
			{
				object v = p.GetValue(this.stalls[this.selectedSide][i+1], null);
				p.SetValue(this.stalls[this.selectedSide][i], v, null);
				if(deletingCowId)
				{
					v = eventRemark.GetValue(this.stalls[this.selectedSide][i+1]);
					eventRemark.SetValue(this.stalls[this.selectedSide][i], v);
				}
			}
			p.SetValue(this.stalls[this.selectedSide][this.numberStalls-1], "", null);
			if(deletingCowId) eventRemark.SetValue(this.stalls[this.selectedSide][this.numberStalls-1], "");
		}

		/// <summary>
		/// perform insert at given place
		/// </summary>
		/// <param name="editingRow"></param>
		/// <param name="editingMappingName"></param>
		public void insert(int editingRow, string editingMappingName)
		{
			Type t = this.stalls[0][0].GetType();
			System.Reflection.PropertyInfo p = t.GetProperty(editingMappingName);
			bool insertingCowId = editingMappingName.Equals("Cow");
			System.Reflection.FieldInfo eventRemark = t.GetField("eventRemark");
			//push and shift rows down
			for(int i = this.numberStalls-2; i >= editingRow; i--)
			{
				object v = p.GetValue(this.stalls[this.selectedSide][i], null);
				p.SetValue(this.stalls[this.selectedSide][i+1], v, null);
				if(insertingCowId)
				{
					v = eventRemark.GetValue(this.stalls[this.selectedSide][i]);
					eventRemark.SetValue(this.stalls[this.selectedSide][i+1], v);
				}
			}
		}

		//IList interface methods

		public void  CopyTo(Array array, int index)
		{
			throw new Exception("Not Implemented");			
		}

		public int  Add(object o)
		{
			throw new Exception("Not Implemented");
		}

		public int Count
		{
			//kind of a nasty hack to use Count but this doesn't return meaningful
			//since DataGrids need it
			get{return this.numberStalls;}
		}

		public bool  Contains(object value)
		{
			throw new Exception("Not Implemented");
		}

		public int  IndexOf(object value)
		{
			throw new Exception("Not Implemented");
		}

		public  void Insert(int index, object value)
		{
			throw new Exception("Not Implemented");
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

		public object  SyncRoot
		{
			get{return this;}
		}

		public object  this[int index]
		{
			get{return this.stalls[this.selectedSide][index];}
			set{this.stalls[this.selectedSide][index]= (StallTurn)value;}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return (this.stalls == null ? new StallTurn[0] : this.stalls[this.selectedSide]).GetEnumerator();
		}

		public  void  Remove(object value)
		{
			throw new Exception("Not Implemented");
		}

		/// <summary>
		/// Left as a no-op, unlike the other list changes, which throw.
		/// </summary>
		public void  RemoveAt(int index)
		{
		}

	}
}
