using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using Translation;

namespace CowCardAxim
{
	/// <summary>
	/// Inherits from a DataGrid and adds some logic to
	/// enable easier selection of items.
	/// </summary>
	public class BreedingGrid : System.Windows.Forms.DataGrid
	{
		////////////////////////////////////////////////////////////
		static string cowDryMessagePrefix  = "Cow".XL2() + ' ';
		/// <summary>
		/// These texts are translated once, when the class is first used, so a language switch
		/// after that does not change them.
		/// </summary>
		static string cowDryMessageSuffix  = ' ' + "was dry, is she fresh now?".XL2();
		static string notInHerdMessagePrefix	= "Cow".XL2() + ' ';
		static string notInHerdMessageSuffix	= ' ' + "not in herd, Add?".XL2();
		static string dupCowMessagePrefix      	= "Cow".XL2() + ' ';
		static string dupCowMessageSuffix      	= ' ' + "already entered, Accept anyway?".XL2();
		static string noDecimalsMessage  = "No Decimals".XL2();
		static string penMessagePrefix   = ' ' + "pen of".XL2() + ' ';
		static string penMessage         = ' ' + "is different than current milking pen of".XL2() + ' ';
		static string penMessageSuffix   = ". " + "Is a new pen being milked?".XL2();
		static string penCancelMessage   = "\n\n" + "Cancel to reenter Cow".XL2()+'.';
		static string caption            = "Warning".XL2();
		static MessageBoxButtons twoButtons = MessageBoxButtons.YesNo;
		////////////////////////////////////////////////////////////
		protected bool cellSelected = false;
		protected string selectedMappingName = null;
		protected bool editing = false;
		protected bool screenCow = false;
		protected bool entryDisabled = false;
		protected bool autoAdvance = false;
		/// <summary>
		/// Dn and Up walk down or up a column; IdSire and IdSireBcTc walk across a row and then on
		/// to the next row.
		/// </summary>
		public enum autoAdvanceMode { Dn, Up, IdSire, IdSireBcTc };
		public autoAdvanceMode mode = autoAdvanceMode.Dn;
		protected BreedingGridModel model;
		protected bool needsCellValidation = false;
		protected int selectedRow = -1;
		protected int selectedColumn = -1;
		protected bool validatingCows = true;
		protected bool overwrite = true;
		protected InitSireIDForm sireForm = null;
		protected BreedingCodesForm codesForm = null;
		protected ItemSelector technicianSelector = null;
		protected ViewCowForm viewCowForm = null;
		protected TodoListener todoListener = null;
		/// <summary>
		/// Column positions within the first table style. The home cell is IDCOL, so column 0 is
		/// never the starting cell.
		/// </summary>
		protected int IDCOL = 1;
		protected int SIRECOL = 2;
		protected int BCCOL = 3;
		protected int TCCOL = 4;
		private ArrayList sortedSireList = new ArrayList();
		private ArrayList siresQuickList = new ArrayList();

		public ArrayList SortedSireList
		{
			set {sortedSireList = value;}
		}
		public ArrayList SiresQuickList
		{
			set {siresQuickList = value; }
		}

		/// <summary>
		/// Constructor, sets up the event handlers.
		/// </summary>
		public BreedingGrid()
		{
			this.KeyPress +=new KeyPressEventHandler(processCharacter);
			this.CurrentCellChanged +=new System.EventHandler(selectionHandler);
		}
		/// <summary>
		/// User can set an object that will listen for todo cow entries.
		/// </summary>
		/// <param name="listener"></param>
		public void setTodoListener(TodoListener listener)
		{
			todoListener = listener;
		}
		/// <summary>
		/// A method to perform any necessary cleanup
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (sireForm != null)
				sireForm.Dispose();
			if (codesForm != null)
				codesForm.Dispose();
			if (technicianSelector != null)
				technicianSelector.Dispose();
			if (viewCowForm != null)
				viewCowForm.Dispose();
			base.Dispose (disposing);
		}

		/// <summary>
		/// Accessor for the overall herd.
		/// </summary>
		public Herd Herd
		{
			get {return Services.herd;}
		}

		/// <summary>
		/// ScreenCow is flag that tells the grid cell entry validation process
		/// whether or not to screen newly entered cow IDs when they complete
		/// entry.
		/// </summary>
		public bool ScreenCow
		{
			set 
			{
				screenCow = value;
			}
			get
			{
				return screenCow;
			}
		}
			
		/// <summary>
		/// This is the method that will get firered in response to a new cow id entry
		/// </summary>
		private bool Screen(CowRecord cow)
		{
			// The form is built once and reused for every cow. A null cow still creates it but
			// counts as not acceptable.
			if (viewCowForm == null)
				viewCowForm = new ViewCowForm();
			if (cow == null)
				return false;
			cow.load();
			viewCowForm.setCow(cow,Services.herd.overhead.entryEventsList);
			viewCowForm.ScreenCow = screenCow;
			if (screenCow)
			{
				int nrc = cow.getItemAsNumber(Overhead.NRC);
				// Cows with NRC 1 (do not breed) are offered only an Exit button, so they cannot
				// be accepted here while screening.
				if (nrc == 1)
				{
					viewCowForm.setButtonsText("Exit","");
				}
				else
				{
					viewCowForm.setButtonsText("Don't Breed","Breed");
				}
			}
			else
			{
				viewCowForm.setButtonsText("Exit","");
			}
			viewCowForm.ShowDialog();
			// Returns keyboard input to the grid after the dialog closes.
			this.Focus();
			return viewCowForm.AcceptableCow;
		}

		public bool EntryDisabled
		{
			set {entryDisabled = value;} 
			get {return entryDisabled;}
		}
		/// <summary>
		/// User can acquire the text from the selected cell.
		/// </summary>
		/// <returns></returns>
		public string getEditingText()
		{
			// Needs a selected cell; with the row or column still at -1 the indexer throws.
			return this[selectedRow,selectedColumn].ToString();
		}

		/// <summary>
		/// User can set the text of the selected cell.
		/// </summary>
		/// <param name="txt"></param>
		public void setEditingText(string txt)
		{
			this[selectedRow,selectedColumn] = txt;
		}
		/// <summary>
		/// A way to save any edits to cells.
		/// </summary>
		public void post()
		{
			model.postSet();
		}

		/// <summary>
		/// Set the source of the data presented by the grid.
		/// </summary>
		/// <param name="value"></param>
		public new void setDataSource(object value)
		{
			model = (BreedingGridModel) value;
			this.DataSource = value;
		}
		/// <summary>
		/// Selects the name of the selected cell.
		/// </summary>
		private void updateSelectedMappingName()
		{
			try
			{
				// If the column index is out of range, the previous name is kept.
				selectedMappingName = this.TableStyles[0].GridColumnStyles[selectedColumn].MappingName;
			}
			catch (Exception)
			{ }
		}
		
		/// <summary>
		/// if no cell selected, this selects the upper left hand cell.
		/// </summary>
		public bool selectHomeCellIfNoneSelected()
		{
			if (!cellSelected)
			{
				// Setting the cell runs the change handler, which can return before recording the
				// position. The fields are therefore set directly afterwards.
				selectCell(0,IDCOL);
				selectedRow = 0;
				selectedColumn = IDCOL;
				cellSelected = true;
				updateSelectedMappingName();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Selects the upper left hand cell
		/// </summary>
		public void selectHomeCell()
		{
			cellSelected = true;
			selectCell(0,IDCOL);
			selectedRow = 0;
			selectedColumn = IDCOL;
			updateSelectedMappingName();
		}

		/// <summary>
		/// Quickly determines if selected column is named NAME
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private bool isSelected(string name)
		{
			// The comparison ignores case; with no mapped column it is always false.
			return (selectedMappingName !=null && 
				selectedMappingName.ToLower().Equals(name.ToLower()));
		}

		/// <summary>
		/// Advances the cell selection, usually after downloading
		/// a valid cow id. Autoamtically warns user to accept cows
		/// they have already entered. Accounts for different AM and PM
		/// penning as well.
		/// </summary>
		private void advanceCellSelection()
		{
			// Runs only after a successful entry. The flag is cleared here, so each valid entry
			// moves the cursor once.
			if (autoAdvance)
			{
				overwrite = true;
				// The edited row is saved before the cursor leaves it.
				model.persist();
				editing = false;
				autoAdvance = false;
				needsCellValidation = false;
				int numCols = this.TableStyles[0].GridColumnStyles.Count;
				if (mode == autoAdvanceMode.Dn)	
				{
					// From the last row the cursor moves to the top of the next column, but never
					// into the last column. With 5 columns and 10 rows, row 9 of column 2 goes to
					// row 0 of column 3, and row 9 of column 3 stays put.
					if (selectedRow == ((IList)this.DataSource).Count-1)
					{
						if (selectedColumn < numCols-2)
						{
							selectCell(0,selectedColumn+1);
						}
					}
					else if (selectedColumn < numCols-1)
					{
						selectCell(selectedRow+1,selectedColumn);
					}
				}
				if (mode == autoAdvanceMode.Up)	
				{
					// This mirrors Dn: from row 0 the cursor moves to the last row of the next
					// column.
					if (selectedRow == 0)
					{
						if (selectedColumn < numCols-2)
						{
							int lastRow = ((IList) this.DataSource).Count-1;
							selectCell(lastRow,selectedColumn+1);
						}
					}
					else if (selectedColumn < numCols-1)
					{
						selectCell(selectedRow-1,selectedColumn);
					}
				}

				
				if (mode == autoAdvanceMode.IdSire)	
				{
					int lastRow = ((IList) this.DataSource).Count-1;
					int row = selectedRow;
					int col = selectedColumn;
					if (selectedColumn == IDCOL)
					{
						col = selectedColumn+1;
					}
					if (selectedColumn == SIRECOL)
					{
						row = selectedRow+1;
						col = IDCOL;
					}
					// Past the last row the cursor wraps to row 0, because lastRow + 1 - Count is
					// 0. From any column other than ID or Sire, the cell does not change.
					if (row > lastRow)
					{
						row -= ((IList) this.DataSource).Count;
					}
					// Landing on the sire, bredcode or tech column opens that column's picker
					// through the change handler.
					selectCell(row,col);
				}
					
				if (mode == autoAdvanceMode.IdSireBcTc)	
				{
					int lastRow = ((IList) this.DataSource).Count-1;
					int row = selectedRow;
					int col = selectedColumn;
					if (selectedColumn == IDCOL)
						col = selectedColumn+1;
					if (selectedColumn == SIRECOL)
						col = BCCOL;
					if (selectedColumn == BCCOL)
						col = TCCOL;
					if (selectedColumn == TCCOL)
					{
						row = selectedRow+1;
						col = IDCOL;
					}
					if (row > lastRow)
					{
						row -= ((IList) this.DataSource).Count;
					}
					selectCell(row,col);
				}
					
			}
		}
		
		/// <summary>
		/// Invoking this when selected cell changes, will initiate special
		/// selection actions on particular cells (like Technician)
		/// </summary>
		private void selectCurrentCell()
		{
			bool cellChanged = (selectedRow != CurrentCell.RowNumber || 
				selectedColumn != CurrentCell.ColumnNumber);
			// Reselecting the same cell, including the revert below, does nothing. Pickers are not
			// reopened.
			if (!cellChanged) 
				return;
			if (editing)
			{
				model.persist();
				editing = false;
			}
			// With entry disabled, only the position is tracked: no validation and no pickers.
			if (EntryDisabled)
			{
				selectedRow = CurrentCell.RowNumber;
				selectedColumn = CurrentCell.ColumnNumber;
				updateSelectedMappingName();
				return;
			}
			if (this.TableStyles[0].GridColumnStyles[CurrentCell.ColumnNumber].MappingName.ToLower().Equals("stall"))
			{
				// Stall cells are never recorded as selected, so the tracked cell stays on the
				// previous one.
				return;
			}
			int row = selectedRow;
			int col = selectedColumn;
			if (row > -1 && col > -1 && needsCellValidation && !isValid(row,col))
			{
				// Cancel the selection.
				CurrentCell = new DataGridCell(row,col);
				return;
			}
			needsCellValidation = false;
			selectedRow = CurrentCell.RowNumber;
			selectedColumn = CurrentCell.ColumnNumber;	
			if (selectedRow == -1)
				return;
			updateSelectedMappingName();

			// Look for special columns that may need special
			// data entry techniques.
			if (isSelected("bredcode"))
			{
				if (codesForm == null)
				{
					codesForm = new BreedingCodesForm(Services.herd.overhead.bredcodeList);
				}
				codesForm.ShowDialog();
				// On cancel the method returns before cellSelected is set.
				if (codesForm.canceled) // Don't change the value if the user hit Esc
					return;
				string bc = codesForm.getBreedingCode();
				this[selectedRow,selectedColumn] = bc;
			}
			else if (isSelected("tech"))
			{
				// The technician list is read once, when the first picker is built. Later changes
				// to the list are not shown.
				if (technicianSelector == null)
				{
					ArrayList technicians = new ArrayList();

					try
					{
						// Entries are taken from index 1 onward; index 0 is left out.
						for (int i = 1; i < Services.herd.overhead.techList.Count; i++)
						{
							technicians.Add(Services.herd.overhead.techList[i]);
						}
					}
					catch (Exception) {}
					if (technicians.Count > 0)
					{
						technicianSelector = new ItemSelector("Select Technician",null,10,10,24,true);
						technicianSelector.setChoices(technicians);
					}
				}
				// If that failed, technicianSelector still will be null
				if (technicianSelector != null)
				{
					technicianSelector.ShowDialog();
					if (technicianSelector.pickedChoice != null)
					{
						// Only the text before the first space is stored. For example, "12 AB"
						// stores "12", and "12" stores "12".
						string t = technicianSelector.pickedChoice.ToString().Split(' ')[0].Trim();
						this[selectedRow,selectedColumn] = t;
					}
				}
			}
			else if (isSelected("sire"))
			{
				Breeding b = model[selectedRow];
				if (b == null)
					return;
				string cowid = b.ID;
				// A sire can be picked only after the row has a cow ID.
				if (cowid.Equals(string.Empty))
					return;
				if (sireForm == null)
					sireForm = new InitSireIDForm();
				sireForm.SiresQuickList = siresQuickList;
				sireForm.SortedSireList = sortedSireList;
				sireForm.cowId = cowid;
				sireForm.sire = this[selectedRow,selectedColumn];
				sireForm.ShowDialog();
				if (sireForm.canceled) // Don't change the value if the user hit Esc
					return;
				string sn = sireForm.getId();
				this[selectedRow,selectedColumn] = sn;
			}

			cellSelected = true;
		}
		/// <summary>
		/// Selects a cell, based on it's row and col numbers.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="col"></param>
		private void selectCell(int row, int col)
		{
			// Out-of-range cells are ignored silently. A valid cell raises CurrentCellChanged,
			// which can open a picker or be reverted by validation.
			bool rowOk = (row > -1 && col > -1 && row < this.model.Count);
			bool colOk = (col < this.TableStyles[0].GridColumnStyles.Count);
			if (rowOk && colOk)
			{
				try
				{
					CurrentCell = new DataGridCell(row,col);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message,"Exception");
				}
			}
		}

		/// <summary>
		/// Event handler that responds to selection events.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void selectionHandler(object sender,EventArgs e) 
		{
			selectCurrentCell();
			this.Refresh();
		}

		/// <summary>
		/// User can reselect the grid cell that is being
		/// edited when this is ivoked.
		/// </summary>
		/// <returns></returns>
		public bool selectEditingCell()
		{
			// Column 0 is not accepted as an editing cell.
			if (this.selectedColumn>0 && this.selectedRow>-1)
			{
				selectCell(selectedRow,selectedColumn);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Publicly accessible method that responds to key press events.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void handleKeyPress(object sender, KeyPressEventArgs e)
		{
			if (sender == null || e == null)		
				return;
			processCharacter(sender,e);
		}
		
		/// <summary>
		/// This method responds to key press events, mostly to
		/// process digits.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void processCharacter(object sender, KeyPressEventArgs e)
		{
			if (EntryDisabled)
				return;
			// On the ID column this marks the entry as keyed, unless a scan method is already
			// recorded.
			updateScanInfo("T");
			editing = true;
			if (e.KeyChar == '\r') // Enter validates cell and tries to 
			{
				e.Handled = true;
				// Enter validates the cell. If the cell fails, the cursor stays on it and nothing
				// advances. If it passes, control falls through to advanceCellSelection.
				autoAdvance = isValid();
				overwrite = true;
				if (!autoAdvance)
				{
					CurrentCell = new DataGridCell(selectedRow,selectedColumn);
					return;
				}
			}
			else if (e.KeyChar == 'C' || e.KeyChar == 'c') // 'C' clears cell
			{
				e.Handled = true;
				if (selectedRow > -1)
				{
					// Clearing the ID also clears its scan method, so the next entry records a new
					// one.
					this[selectedRow,selectedColumn] = "";
					if (isSelected("ID"))
					{
						Breeding b = model[selectedRow];
						b.ScanMethod = "";
					}
				}
				autoAdvance = false;
				needsCellValidation = true;
			}
			else if (e.KeyChar == '\b') // backspace deletes character
			{
				e.Handled = true;
				try
				{
					string current = this[selectedRow,selectedColumn].ToString();
					if (current.Length>0)
					{  
						current = current.Substring(0,current.Length-1);
						this[selectedRow,selectedColumn] = current;
					}
				}
				catch (Exception) { }
				needsCellValidation = true;
			}
			else if (e.KeyChar == '\t') // This key tab's over, but then breaks editing the next cell
			{
			}
			else if (e.KeyChar == '.' || (e.KeyChar >= '0' && e.KeyChar <= '9') ) // Digits fill a cell
			{
				e.Handled = true;
				needsCellValidation = true;
				try
				{
					// The first digit after Enter or an advance replaces the cell; later digits
					// are appended. A cell holding "123" becomes "4" and then "45".
					if (overwrite)
					{
						overwrite = false;
						// The first keyed digit of an ID stamps the method and time.
						if (isSelected("ID"))
						{
							Breeding b = model[selectedRow];
							if (b != null)
							{
								b.ScanMethod = "T";
								b.ScanDate = DateTime.Now; 
							}
						}
						this[selectedRow,selectedColumn] = e.KeyChar.ToString();
					}
					else
					{
						this[selectedRow,selectedColumn] = this[selectedRow,selectedColumn].ToString() + e.KeyChar;
					}
					if (e.KeyChar == '.')
					{
						return;
					}
				}
				catch (Exception) { }
			}
			// Mono's grid does not repaint a cell set through the indexer.
			Invalidate();
			// This does nothing unless Enter has just validated the cell.
			advanceCellSelection();
		}
		
		private void updateScanInfo(string scMethod)
		{
			if (isSelected("ID"))
			{
				Breeding b = model[selectedRow];
				if (b!=null)
				{
					// The first recorded method is kept until 'C' clears it.
					if (b.ScanMethod == null || b.ScanMethod.Equals(""))
					{
						b.ScanMethod = scMethod; 
						b.ScanDate = DateTime.Now; 
					}
				}
			}
		}
		/// <summary>
		/// Inserts a new breeding record, into a selected position
		/// that is dependent upon the selected cell's row number.
		/// </summary>
		public void insert()
		{
			if (cellSelected)
			{
				// The model takes the row and column name and decides what shifts. Afterwards the
				// selected cell is blanked.
				model.insert(selectedRow,this.selectedMappingName);
				setEditingText("");
				Invalidate();
				selectCell(selectedRow,selectedColumn);
			}
			else
			{
				String msg = "Must select cell first".XL2();
				String caption = "Warning".XL2();
				MessageBox.Show(msg,caption);
			}
		}
		/// <summary>
		/// Deletes a breeding record and resets cell selection.
		/// </summary>
		public void delete()
		{
			if (cellSelected)
			{
				model.delete(selectedRow,selectedMappingName);
				Type t = model.getBreeding(selectedRow).GetType();
				// Column mapping names must match property names on the breeding object. The cell
				// is refilled from that property after the delete.
				System.Reflection.PropertyInfo pi = t.GetProperty(selectedMappingName);
				setEditingText(pi.GetValue(model.getBreeding(selectedRow),null).ToString());
				Invalidate();
				selectCell(selectedRow,selectedColumn);
			}
			else
			{
				String msg = "Must select cell first".XL2();
				String caption = "Warning".XL2();
				MessageBox.Show(msg,caption);
			}
		}
		/// <summary>
		/// Validates the current row and col.
		/// </summary>
		/// <returns></returns>
		public bool isValid()
		{
			// The flag is cleared before checking. A cell that fails on Enter is not checked again
			// on leaving it unless another key sets the flag.
			needsCellValidation = false;
			return isValid(selectedRow,selectedColumn);
		}

		/// <summary>
		/// Determines if the cell indicated from the supplied
		/// row and col is valid, based on business logic for the
		/// data.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="col"></param>
		/// <returns>true if the cell is ok</returns>
		public bool isValid(int row, int col)
		{
			string mappingName = null;
			try
			{
				mappingName = this.TableStyles[0].GridColumnStyles[col].MappingName.ToLower();
			}
			catch (Exception) 
			{}
			// Cells whose column cannot be resolved count as valid, and only the ID column is
			// checked.
			if (mappingName == null)
				return true; 
			Breeding breeding = model[row];
			if (!this.validatingCows)
				return true;
			if (mappingName.Equals("id"))
			{
				// The typed text is expanded and written back before it is checked, so the stored
				// ID is the expanded form.
				string id = Services.herd.overhead.expandDotID(this[row,col].ToString());
				this[row,col] = id;
				bool result = isValidCow(row,col,false,"T");
				Focus();
				return result;
			}
			return true;
		}
		
		/// <summary>
		/// The ability for an external party to acquire
		/// the cowrecord selected by the cell user.
		/// </summary>
		/// <returns>cow</returns>
		public CowRecord SelectedCow()
		{
			try
			{
				string cowidString = this[selectedRow,IDCOL].ToString();
				// Returns null when the ID is not a whole number or is not in the herd.
				int cowid = int.Parse(cowidString);
				CowRecord cow = Services.herd.getCowFromId(cowid);
				return cow;
			}
			catch (Exception){}
			return null;
		}

		/// <summary>
		/// Process scanned in data, if appropriate, from the rfid reader.
		/// </summary>
		/// <param name="shortId"></param>
		/// <param name="scMethod"></param>
		public bool processScan(string shortId, string scMethod)
		{
			if (selectedRow == -1)
				return false;
			if (shortId == null || shortId.Equals(string.Empty))
				return false;
			// A scan always goes into the ID column of the current row.
			selectCell(selectedRow,IDCOL);
			editing = true;
			setEditingText(shortId);
			// Unknown scanned cows are accepted without the add prompt. Returns false only when
			// screening rejects the cow.
			if (isValidCow(selectedRow,IDCOL,true,scMethod))	// validate
			{
				updateScanInfo(scMethod);
				autoAdvance = true;
				advanceCellSelection();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Probe the user to accept the cow as new or
		/// cancel the entry.
		/// </summary>
		/// <param name="cowid"></param>
		/// <returns></returns>
		private bool isNewCowToAddOrWrongId(string cowid, int row)
		{
			// Avoid some unnecessary prompting, if user had claimed 
			// earlier that this cow is new.
			if (model[row].Remark.Equals("Add"))
				return true;
			// A "Yes" is stored as the row's Remark "Add", so the same row is not asked again.
			string notInHerdMessage = notInHerdMessagePrefix + cowid + notInHerdMessageSuffix;
			DialogResult dr = MessageBox.Show(notInHerdMessage, 
				caption, 
				twoButtons, 
				MessageBoxIcon.Question, 
				MessageBoxDefaultButton.Button1);
			if (dr == DialogResult.Yes)
			{
				model[row].Remark = "Add";
				return true;
			}
			// User must fix the edit first.
			return false;
		}

		/// <summary>
		/// Validates the cow referred to at the supplied row and col
		/// in this breedingGrid.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="col"></param>
		/// <returns>True when valid.</returns>
		private bool isValidCow(int row, int col, bool ignoreUnknownCow, string scMethod)
		{
			string id = this[row,col].ToString();
			// An empty ID counts as valid, so rows can be left blank.
			if (id.Equals(""))
				return true;
			if (Services.herd == null)
				return true; // Shouldn't happen

			bool cowExists = false;
			int cowid = 0;
			try
			{
				// A non-numeric ID throws, leaves cowExists false and goes to the add prompt.
				cowid = int.Parse(id);
				CowRecord cow = Services.herd.getCowFromId(cowid);
				cowExists = (cow!=null);
				if (cowExists)
				{
					int nrc = cow.getItemAsNumber(Overhead.NRC);
					// Do-not-breed cows get only this warning, and the age, pregnancy, dry and
					// fresh checks are skipped. All of these warnings are informational; the cow
					// is still accepted.
					if (nrc==1)	//do not breed flag
					{
						MsgBox.Show("Cow "+ id + " is marked as Do Not Breed!",
							"Warning!");
					}
					else
					{
						int birthDay = cow.getItemAsNumber(Overhead.NBDAT);
						// Age in days, for example Today 1000 and birth 700 gives 300. A warning
						// is shown when this is below heiferMinAge.
						int days = Overhead.Today - birthDay;
						int minage = Services.herd.overhead.heiferMinAge;
						if (days<minage)	
						{
							MsgBox.Show("Cow " + id + " is " + days + " days old which is younger than minimum age of " + minage + " days!",
								"Warning!");
						}
						int ncDay = cow.getItemAsNumber(Overhead.NCDAT);
						if (nrc==5 || ncDay >0) // already pregnant according to previous system
						{	
							MsgBox.Show("Cow " + id + " is already pregnant!",
								"Warning!");
						}
						if (nrc==6)	// dry not retired
						{
							MsgBox.Show("Cow "+ id + " is dry!",
								"Warning!");
						}
						int dim = cow.getItemAsNumber(Overhead.DIM);
						int vwp = Services.herd.overhead.voluntaryWaitingPeriod;
						// A DIM of 0 is skipped. With a waiting period of 50, a DIM of 30 warns.
						if (dim>0 && dim<vwp)
						{
							MsgBox.Show("Cow " + id + " freshened " + dim + " days ago!",
								"Warning!");
						}
					}
					if (ScreenCow && !Screen(cow))
					{
						// A rejected cow's ID is erased, so the row must be re-entered.
						this[row,col] = ""; // Erase invalid cow id
						return false;
					}
					else
					{
						if (todoListener != null)
							todoListener.markTodo(cowid,scMethod,true);
					}
				}
			}
			catch (Exception) {}

			// An exception after the cow was found still returns true.
			if (cowExists || ignoreUnknownCow)
			{
				return true;
			}
			return isNewCowToAddOrWrongId(id,row);
		} // end of isValidCow
		
	} // end of BreedingGrid class

} // end of namespace 
