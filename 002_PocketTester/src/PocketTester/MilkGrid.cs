/*
 * Lets a grid of stall rows be filled from keys and RFID reads, and checks each cow id and weight
 * as the user moves between cells. Key presses go through processCharacter, which edits the
 * selected cell's text. Return, or a second weight digit, runs isValid; on success
 * advanceCellSelection persists the side and moves by the chosen mode. Each cell change goes
 * through selectCurrentCell, which re-validates a cell left mid-edit and snaps back to it when it
 * fails. Cow checks use herdIndex, built by rebuildValidationIndex from dcIndex, posted turns and
 * the current model, so setDataSource and rebuildValidationIndex must run before entry.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Reflection;

namespace PocketTester {
    public class MilkGrid : System.Windows.Forms.DataGrid {
		/// <summary>
		/// True once a cell has been taken for editing, and only selectHomeCell clears it. While it
		/// is set, keys are processed, the outline is drawn and leaving a cell persists the
		/// selected side.
		/// </summary>
		protected bool editing;
		/// <summary>
		/// Mapping name of the selected column. isSelected compares it case-insensitively to decide
		/// how keys and validation treat the cell.
		/// </summary>
		protected string selectedMappingName;
		protected MilkTestModel model;
        /// <summary>
        /// Herd data handed in by setDCIndex, keyed by UInt32 cow id. rebuildValidationIndex copies
        /// it into herdIndex rather than adding to it.
        /// </summary>
        private Hashtable dcIndex;
        /// <summary>
        /// Maps a UInt32 cow id to a Cow and is used by isValidCow. It is null until
        /// rebuildValidationIndex runs, and while null every cow id passes.
        /// </summary>
        private Hashtable herdIndex;
        /// <summary>
        /// Maps a sample key to a cow and is created lazily. rebuildValidationIndex resets it to
        /// null and refills it from posted turns.
        /// </summary>
        private Hashtable sampleIndex;
		/// <summary>
		/// -1 means no cell has been accepted yet. It is set only in selectCurrentCell, after the
		/// cell being left passes validation.
		/// </summary>
		protected int selectedRow = -1;
		protected int selectedColumn = -1;
        /// <summary>
        /// Prompt pieces are translated once, when the class is first used, and are joined around
        /// the cow id or value when a prompt is shown.
        /// </summary>
        private static string cowDryMessagePrefix = Translator.XL2("Cow") + ' ';
        private static string cowDryMessageSuffix = ' ' + Translator.XL2("was dry, is she fresh now?");
        private static string notInHerdMessagePrefix = Translator.XL2("Cow") + ' ';
        private static string notInHerdMessageSuffix = ' ' + Translator.XL2("not in herd, Add?");
        private static string dupCowMessagePrefix = Translator.XL2("Cow") +' ';
        private static string dupCowMessageSuffix = ' ' + Translator.XL2("already entered, Accept anyway?");
        private static string noDecimalsMessage = Translator.XL2("No Decimals");
        private static string penMessagePrefix = ' ' + Translator.XL2("pen of") + ' ';
        private static string penMessage = ' ' + Translator.XL2("is different than current milking pen of") + ' ';
        private static string penMessageSuffix = ". " + Translator.XL2("Is a new pen being milked?");
        private static string penCancelMessage = "\n\n" + Translator.XL2("Cancel to reenter Cow") + '.';
        private static string caption = Translator.XL2("Warning");
        private static MessageBoxButtons twoButtons = MessageBoxButtons.YesNo;
        private static MessageBoxButtons threeButtons = MessageBoxButtons.YesNoCancel;
		/// <summary>
		/// With require2digitweights, Return on a weight of zero or one character is ignored. With
		/// autoAdvance2Digits, the second weight character validates and advances without Return.
		/// </summary>
		protected bool require2digitweights = false; 
		protected bool autoAdvance2Digits = false;
		/// <summary>
		/// Inserts a decimal point before the last digit of a weight of three or more digits, so
		/// 456 becomes 45.6.
		/// </summary>
		protected bool lastDigitAutoDecimal = true;
		/// <summary>
		/// Chooses the sick code picker: ata or mndhi, compared case-insensitively. Any other code
		/// opens no picker.
		/// </summary>
		protected string CAR = "ATA";
        protected SickCodesForm scf = null;
        protected SickCodesForm_MN scf_mn = null;
		/// <summary>
		/// Zero or less turns the maximum weight check off.
		/// </summary>
		protected float maxWtLimit = 0.0f;
		/// <summary>
		/// Set by a successful validation and consumed by advanceCellSelection, which moves only
		/// while it is true.
		/// </summary>
		protected bool autoAdvance = false;
		/// <summary>
		/// Dn and Up walk down or up a column and wrap into the next column. Oe and IdWt alternate
		/// between columns 1 and 2 along the rows.
		/// </summary>
		public enum autoAdvanceMode {Dn, Up, Oe, IdWt};
		public autoAdvanceMode mode = autoAdvanceMode.Dn;
		protected bool validatingCows = true;
		/// <summary>
		/// Set by any edit of the cell text. If it is still set when the selection moves, the cell
		/// being left is validated first.
		/// </summary>
		protected bool needsCellValidation = false;
		/// <summary>
		/// True right after an advance or Return, so the next digit replaces the cell text instead
		/// of appending to it.
		/// </summary>
		protected bool overwrite = true;

        /// <summary>
        /// Routes both the grid's own key presses and its cell changes into the editing logic.
        /// </summary>
        public MilkGrid() : base() {
		   this.KeyPress += new KeyPressEventHandler(processCharacter);
		   this.CurrentCellChanged += new EventHandler(selectionHandler);
		}
		
        /// <summary>
        /// The device's grid has no cell editor: a desktop cell editor stays hidden and hands the
        /// focus, and so the keys, back to the grid, which marks the cell being edited itself.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e) {
            base.OnControlAdded(e);
            if (!(e.Control is TextBox)) return;
            e.Control.VisibleChanged += delegate { if (e.Control.Visible) e.Control.Visible = false; };
            e.Control.GotFocus += delegate { Focus(); };
        }

        /// <summary>
        /// Outlines the selected cell with a 2-pixel highlight while editing, since no cell editor
        /// is shown.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            if (editing && selectedRow > -1 && selectedColumn > -1)
                e.Graphics.DrawRectangle(new System.Drawing.Pen(System.Drawing.SystemColors.Highlight, 2), GetCellBounds(selectedRow, selectedColumn));
        }

        /// <summary>
        /// A cell written here is repainted at once, as on the device.
        /// </summary>
        public new object this[int row, int col] {
            get { return base[row, col]; }
            set { base[row, col] = value; Invalidate(GetCellBounds(row, col)); }
        }

        /// <summary>
        /// Reads through the repainting indexer and needs a selected cell.
        /// </summary>
        public string getEditingText() {
            return this[selectedRow, selectedColumn].ToString();
        }

        public void setEditingText(string txt) {
			this[selectedRow, selectedColumn] = txt;
		}

        /// <summary>
        /// An RFID read fills the cow column of the current row and advances only when the cow
        /// passes validation. A read is dropped while the cell being left fails validation.
        /// </summary>
        public void setRFIDCow(string cowId) {
            if (selectedRow == -1) { return; }
            selectCell(selectedRow, 1);
            if (selectedColumn != 1) { return; }
            setEditingText(cowId);
            // With cow validation on, isValid also records this milking on the herd entry. With it
            // off, isValidCow still runs the herd prompts on the read.
            if (validatingCows ? isValid(selectedRow, 1) : isValidCow(selectedRow, 1)) {
                autoAdvance = true;
                advanceCellSelection();
            }
        }

        /// <summary>
        /// A sample that is already present is given the new cow.
        /// </summary>
        public void addSamples(Hashtable newSamples) {
            // Empty or null input leaves sampleIndex as it is. An exception partway through stops
            // the copy, but pairs already copied are kept.
            if (newSamples == null || newSamples.Count == 0 ) { return; }
            ICollection keys = newSamples.Keys;
            if (keys == null || keys.Count == 0) { return; }
            IEnumerator enumr = keys.GetEnumerator();
            if (enumr == null) { return; }
            try {
                while (enumr.MoveNext()) {
                    Object sample = enumr.Current;
                    Object cow = newSamples[sample];
                    if (sampleIndex == null) {
                        sampleIndex = new Hashtable();
                    }
                    sampleIndex[sample] = cow;
                }
            } catch (Exception) { }
        }

        public Hashtable getSamplesIndex() {
            return sampleIndex;
        }

        /// <summary>
        /// Posts the turn in the model, then starts the next turn from the home cell.
        /// </summary>
        public void postTurn() {
            model.postTurn();
            cycleNextTurn();
        }

        public void cycleNextTurn() {
            model.cycleNextTurn();
            // The home cell is row 0, column 1.
            selectCell(0, 1);
            this.Invalidate(); // forces re-read of the model (DataGrid)
        }
        
        public void set2DigitWeightMinimum(Boolean val) {
            require2digitweights = val;
        }

        public void set2DigitAutoAdvance(Boolean val) {
            autoAdvance2Digits = val;
        }

        public void setLastDigitAutoDecimal(Boolean val) {
            lastDigitAutoDecimal = val;
        }

        public void setValidatingCows(Boolean val) {
            validatingCows = val;
        }

        public void setMaxWeight(Single maxLimit) {
            maxWtLimit = maxLimit;
        }

        public void setCAR(string code) {
            CAR = code;
        }

        public void setDCIndex(Hashtable dcIndex) {
            this.dcIndex = dcIndex;
        }

        /// <summary>
        /// The model is kept with its own type for the editing logic and is also bound as the
        /// grid's data source. Most other methods need it set first.
        /// </summary>
        public void setDataSource(Object value) {
            model = (MilkTestModel) value;
            this.DataSource = value;
        }

        public void rebuildValidationIndex() {
            if (dcIndex != null) {
                // Clone makes a shallow copy, so adding cows to herdIndex leaves dcIndex's set of
                // keys unchanged.
                herdIndex = (Hashtable)dcIndex.Clone(); // Add values to index, as done when entering turns                
            } else {
                herdIndex = new Hashtable();  // recoupled does not have initial DC              
            }
            // Samples are rebuilt only from posted turns, so pairs added through addSamples before
            // this call are dropped.
            sampleIndex = null;
            retrievePersistedCows(); // KISS method
        }

        /// <summary>
        /// With the weight column selected, 456 gives 45.6 while 45 stays 45. In any column, .5
        /// becomes 0.5. Text that already holds a point only gets the leading-point check.
        /// </summary>
        private string getAutoDecimalValue(string text) {
            if (lastDigitAutoDecimal && isSelected("weight")) {
                int len = text.Length;
                if (len > 2 && text.IndexOf('.') < 0) { // just to be careful
                    return text.Substring(0, len-1) + '.' + text.Substring(len-1);
                }
            }
            if (text.StartsWith(".")) {
                text = '0' + text;
            }
            return text;
        }

		/// <summary>
		/// An out-of-range column keeps the previous name.
		/// </summary>
		private void updateSelectedMappingName() {
			try {
				selectedMappingName = TableStyles[0].GridColumnStyles[selectedColumn].MappingName;;					
			} catch (Exception) {}
		}

        /// <summary>
        /// Returns true when it moved to the home cell because editing had not started yet.
        /// </summary>
        public bool selectHomeCellIfNoneSelected(){
			if(!editing){
				selectCell(0,1);
				return true;
			} else {
				return false;
			}
        }
		
		/// <summary>
		/// Clearing editing first stops selectCurrentCell from persisting the side on this move.
		/// </summary>
		public void selectHomeCell() {
			editing = false;
			selectCell(0,1);
		}
		
        private bool isSelected(string name){
        	return  selectedMappingName != null && selectedMappingName.ToLower().Equals(name.ToLower());
        }

		/// <summary>
		/// Persists the selected side, clears any pending validation, then moves by mode. Dn: on
		/// the last row it wraps to row 0 of the next column unless it is already at or past the
		/// second-to-last column; otherwise it goes down one row. With 4 columns and 10 rows, row 9
		/// column 1 goes to row 0 column 2, while row 9 column 2 stays put.
		/// </summary>
		private void advanceCellSelection() {
			if (autoAdvance) {
				overwrite = true;	
				model.persistSide(model.getSelectedSide());
				autoAdvance = false;
				needsCellValidation = false;
				int cols = TableStyles[0].GridColumnStyles.Count;
				if (mode == autoAdvanceMode.Dn) {
					if (selectedRow == ((IList)this.DataSource).Count - 1) {
						if (selectedColumn < cols - 2){
							selectCell(0, selectedColumn + 1);
						}
					} else {
						if (selectedColumn < cols - 1){
							selectCell(selectedRow + 1, selectedColumn);
						}
					}
				}
				// Up mirrors Dn: from row 0 it wraps to the last row of the next column.
				if (mode == autoAdvanceMode.Up) {
					if (selectedRow == 0) {
						if (selectedColumn < cols - 2){
                            int rows = ((IList)this.DataSource).Count - 1;
                            selectCell(rows, selectedColumn + 1);
						}
					} else {
						if (selectedColumn < cols - 1){
							selectCell(selectedRow - 1, selectedColumn);
						}
					}
				}
				// Oe: column 1 goes to column 2 of the same row, and column 2 goes to column 1 two
				// rows down, wrapping by the row count. With 10 rows, row 9 column 2 goes to row
				// 11 - 10 = 1, column 1. In other columns the cell stays.
				if (mode == autoAdvanceMode.Oe) {
                    int rows = ((IList)this.DataSource).Count - 1;
                    int nextRow = selectedRow;
                    int nextCol = selectedColumn;
                    if (selectedColumn == 1) { nextCol = selectedColumn + 1; }
                    if (selectedColumn == 2) { nextRow = selectedRow + 2; nextCol = 1; }
                    if (nextRow > rows) { nextRow = nextRow - ((IList)this.DataSource).Count; }
                    selectCell(nextRow, nextCol);
				}
                // IdWt pairs the columns the same way but moves one row down, so with 10 rows, row
                // 9 column 2 wraps to row 0.
                if (mode == autoAdvanceMode.IdWt) {
                    int rows = ((IList)this.DataSource).Count - 1;
                    int nextRow = selectedRow;
                    int nextCol = selectedColumn;
                    if (selectedColumn == 1) { nextCol = selectedColumn + 1; }
                    if (selectedColumn == 2) { nextRow = selectedRow + 1; nextCol = 1; }
                    if (nextRow > rows) { nextRow = nextRow - ((IList)this.DataSource).Count; }
                    selectCell(nextRow, nextCol);
                }
			}
		}

		/// <summary>
		/// Runs on every cell change. A call with an unchanged cell returns at once, which ends the
		/// re-entry caused by the snap-back assignments below.
		/// </summary>
		private void selectCurrentCell() {
			bool changed = !(selectedRow == CurrentCell.RowNumber);
			changed = changed || !(selectedColumn == CurrentCell.ColumnNumber);
			if (!changed) { return; }
			if(editing){ model.persistSide(model.getSelectedSide()); }
			// A move onto the stall column is left unrecorded, so selectedRow and selectedColumn
			// keep the previous cell.
			if (TableStyles[0].GridColumnStyles[CurrentCell.ColumnNumber].MappingName.ToLower().Equals("stall")){ 
				return; 
			}
			int curRow = selectedRow;
			int curCol = selectedColumn;
			// Only a cell edited since its last validation is checked. On failure the grid is put
			// back on that cell and the selection is not updated.
			if (curRow > -1 && curCol > -1 && needsCellValidation) {
				if (!isValid(curRow, curCol)) {
					CurrentCell = new DataGridCell(curRow, curCol);
					return;
				}
			}
			needsCellValidation = false;		
			selectedRow = CurrentCell.RowNumber;
			selectedColumn = CurrentCell.ColumnNumber;
			updateSelectedMappingName();
            // The sick code column is filled from a picker dialog rather than from keys, and then
            // the selection returns to the cell that was left.
            if (isSelected("sickcode")) {
                if (CAR.ToLower().Equals("ata")) {
                    if (scf == null) {
                        scf = new SickCodesForm();
                    }
                    scf.ShowDialog();
                    this[selectedRow, selectedColumn] = scf.selectedCode;
                } else if (CAR.ToLower().Equals("mndhi")) {
                    if (scf_mn == null) {
                        scf_mn = new SickCodesForm_MN();
                    }
                    scf_mn.ShowDialog();
                    this[selectedRow, selectedColumn] = scf_mn.selectedCode;
                }
                this.CurrentCell = new DataGridCell(curRow, curCol);
            } else {
                // Any other column becomes the cell being edited.
                editing = true;
            }
		}

        /// <summary>
        /// Out-of-range targets are ignored without notice. The row is bounded by the model's count
        /// and the column by the first table style.
        /// </summary>
        private void selectCell(int row, int col) {
            if (row > -1 && col > -1 && row < model.Count &&  col < TableStyles[0].GridColumnStyles.Count) {
                try {
                    CurrentCell = new DataGridCell(row, col); 
                } catch (Exception e) {
                    MessageBox.Show(e.Message, "Exception");
				}
            }
        }

        /// <summary>
        /// Refresh repaints, so the edit outline follows the new cell.
        /// </summary>
        private void selectionHandler(object sender, EventArgs e) {
            selectCurrentCell();
			this.Refresh();
        }
		
		/// <summary>
		/// Asks again for the remembered cell. Returns false when no cell past column 0 is
		/// remembered.
		/// </summary>
		public bool selectEditingCell(){
			if (selectedColumn > 0 && selectedRow > -1){
				selectCell(selectedRow, selectedColumn);
				return true;
			} else {
				return false;
			}
		}
		
		/// <summary>
		/// Lets key events raised elsewhere use the grid's key handling. A null sender or null args
		/// are ignored.
		/// </summary>
		public void handleKeyPress(object sender, KeyPressEventArgs e){
			if (sender == null || e == null){ return; }      
            processCharacter(sender, e);
		}

        /// <summary>
        /// Keys act only while editing. Return validates and advances, C clears, Backspace drops
        /// the last character, and digits or a point edit the text. Each branch that does not
        /// return early ends in advanceCellSelection, which moves only if autoAdvance was set true.
        /// </summary>
        private void processCharacter(object sender, KeyPressEventArgs e) {
            if (editing) {
                if (isSelected("weight")) { // we want to signal to recalculate this field even if nothing is entered in model[selectedRow]
                    ((StallTurn)model[selectedRow]).ValidatedWeight = false;
                }
                if (e.KeyChar == '\r') {
                    e.Handled = true;
                    try {
                        // With require2digitweights, a weight of 7 followed by Return is ignored,
                        // leaving the text open for another digit or a move away.
                        if (isSelected("weight") && require2digitweights && this[selectedRow, selectedColumn].ToString().Length <= 1) {
						    return; // force user to input 2 digits via manual clicking to another cell or reenter wt via auto-advanced
					    }
				    } catch (Exception) {}
                    autoAdvance = isValid(); // prepare for auto-advance
                    overwrite = true;
                    if (!autoAdvance) {
                        CurrentCell = new DataGridCell(selectedRow, selectedColumn); // reset selected Edit cell
                        return;
                    }
                } else if (e.KeyChar == 'C') {
					e.Handled = true; // ignore
					// Clearing sets up validation on leaving, and an empty cow or weight passes
					// it.
					this[selectedRow, selectedColumn] = "";
                    autoAdvance = false; // prepare for auto-advance
                    needsCellValidation = true; 
                } else if (e.KeyChar == '\b') { // backspace == 8
					e.Handled = true; // ignore
					try {
						string temp = this[selectedRow, selectedColumn].ToString();		
						if (temp.Length > 0) {
							temp = temp.Substring(0, temp.Length - 1);
							this[selectedRow, selectedColumn] = temp;
						}
					} catch (Exception) {}
                    needsCellValidation = true;
                } else if (e.KeyChar == '\t') {
                    // tablet Tab acts as Return
                } else if (e.KeyChar == '.' || (e.KeyChar >= '0' && e.KeyChar <= '9')) {
                    e.Handled = true;
                    needsCellValidation = true;
                    try {
                        // The first digit after an advance or Return replaces the old value, and
                        // later digits append, so typing 4 then 5 gives 45.
                        if (overwrite) {
                            overwrite = false;
                            this[selectedRow, selectedColumn] = e.KeyChar.ToString(); // convert to string sees more than one key at a time
                        } else {
                            this[selectedRow, selectedColumn] = this[selectedRow, selectedColumn].ToString() + e.KeyChar; // convert to string sees more than one key at a time
                        }
                        if (e.KeyChar == '.') {
                            return; // undecided if valid
                        }
                        // With autoAdvance2Digits, typing 4 then 5 in a weight cell validates 45
                        // and advances without Return. If that fails, overwrite is true, so the
                        // next digit starts the weight over.
                        if (isSelected("weight") && autoAdvance2Digits && this[selectedRow, selectedColumn].ToString().Length >= 2) {
                            autoAdvance = isValid(); // prepare for auto-advance
                            overwrite = true;
                            if (!autoAdvance) {
                                CurrentCell = new DataGridCell(selectedRow, selectedColumn); // reset selected Edit cell
                                return;
                            }
                        }
                    } catch (Exception) {}
                }
                advanceCellSelection();
            }
        }

        /// <summary>
        /// The stall column is excluded. The model inserts at the selected row and column name,
        /// then the cell is blanked and the grid re-reads the model.
        /// </summary>
        public void insert() {
			if (isSelected("Stall")){ return; }
            if (editing) {
                model.insert(selectedRow, selectedMappingName);
                setEditingText("");
                this.Invalidate(); // forces re-read of the model (DataGrid)
                selectCell(selectedRow, selectedColumn);
            } else {
				String message = Translator.XL2("Must select cell first");
				String caption = Translator.XL2("Warning");
                MessageBox.Show(message, caption);
            }
        }

        public void delete() {
			if (isSelected("Stall")){ return; }
            if (editing) {
                // After the model deletes, the cell text is re-read from the StallTurn property
                // named by the column's mapping name, so each editable mapping name must match
                // such a property.
                model.delete(selectedRow, selectedMappingName);
				// This depends on mapping names for StallTurn
				Type type = model.getStallTurn(selectedRow).GetType();
				PropertyInfo prop = type.GetProperty(selectedMappingName);
                setEditingText(prop.GetValue(model.getStallTurn(selectedRow), null).ToString());
                this.Invalidate(); // forces re-read of the model (DataGrid)
                selectCell(selectedRow, selectedColumn);
            } else {
				String message = Translator.XL2("Must select cell first");
				String caption = Translator.XL2("Warning");
                MessageBox.Show(message, caption);
            }
        }

        /// <summary>
        /// Adds cows and samples from each posted turn, then each cow in the current model under
        /// its milking. A turn's cows, milkings and samples lists are read by the same index, so
        /// they must be the same length.
        /// </summary>
        public void retrievePersistedCows() {
            FileInfo[] postFiles = Turn.getPostedFiles();
            foreach (FileInfo postFile in postFiles) {
                Turn persistedTurn = new Turn(postFile.FullName);
                // Apparently, we have local knowledge of cow numbers we need to cache:
                ArrayList ids = persistedTurn.cows;
                ArrayList milkings = persistedTurn.milkings;
                ArrayList samples = persistedTurn.samples;
                for (int j = 0; j < ids.Count; j++) {
                    // The cow goes in before its sample, so the sample lookup can find it.
                    addNewCowsToValidationIndex(ids[j].ToString(), milkings[j].ToString());
                    addNewSamplesToSampleIndex(samples[j].ToString(), ids[j].ToString());
                }
            }
            // Cows already in this turn get the current milking, so entering one again raises the
            // duplicate prompt.
            for (int side = 0; side < model.getNumberSides(); side++) {
                for (int r = 0; r < model.getNumberStalls(); r++) {
                    string cowid = model.getStallTurn(side, r).Cow;
                    addNewCowsToValidationIndex(cowid, model.milking.ToString());
                }
            }
        }

        /// <summary>
        /// For a known id, only its milking is updated. For a new id, a Cow is created with the
        /// model's last pen, or 0 when that does not parse. An id or milking that does not parse,
        /// such as an empty string, is skipped without notice.
        /// </summary>
        private void addNewCowsToValidationIndex(string idString, string milking) {
            try {
                byte newMilking = Byte.Parse(milking);
                UInt32 id = UInt32.Parse(idString);
                if (herdIndex.ContainsKey(id)) {
                    Cow cow = (Cow)herdIndex[id];
                    cow.Milking = newMilking;
					herdIndex[id] = cow; // optional because object is a referece type
                } else {
                    byte pen = 0;
                    try {
                        pen = (byte)Int32.Parse(model.lastPen); // model.lastPen may be referencing an older milking than the new cow
                    } catch (Exception) {}
                    Cow cow = new Cow(id, false, 0, pen, newMilking, 0.0, 0);
                    herdIndex.Add(id, cow);
                }
            } catch (Exception) { }
        }

        /// <summary>
        /// The sample maps to the herd's Cow object. Empty samples are skipped, and an unknown cow
        /// is only written to the console.
        /// </summary>
        private void addNewSamplesToSampleIndex(string sample, string idString) {
            if (sample.Equals(string.Empty)) { return; }
            try {
                UInt32 id = UInt32.Parse(idString);
                if (herdIndex.ContainsKey(id)) {
                    Cow cow = (Cow)herdIndex[id];
                    if (sampleIndex == null) { sampleIndex = new Hashtable(); }
                    sampleIndex[sample] = cow;
                } else {
                    throw new Exception("Missing cow!");
                }
            } catch (Exception e) {
                Console.WriteLine(e.Message);
            }
        }

		/// <summary>
		/// Validates the selected cell and clears the pending-validation flag whatever the result.
		/// </summary>
		public bool isValid() {
			needsCellValidation = false;
			return isValid(selectedRow, selectedColumn);
		}

		/// <summary>
		/// Stall, sample, pen and sick code always pass, and so does an unknown column. Weight is
		/// checked only while not yet validated, and the result is stored on the row.
		/// </summary>
		public bool isValid(int row, int col) {
			string mappingName = null;
			try {
				mappingName = TableStyles[0].GridColumnStyles[col].MappingName.ToLower();
			} catch (Exception) {}
			if(mappingName == null){ // could be out of range for initial empty records
				return true;
			}
			StallTurn stallTurn = (StallTurn)model[row];
			if(mappingName.Equals("stall")){ return true; } 
			if(mappingName.Equals("sample")){ return true; }
            if (mappingName.Equals("pen")) { return true; }
            if (mappingName.Equals("sickcode")) { return true; }
			if(mappingName.Equals("weight") && !stallTurn.ValidatedWeight){
				bool weightValid = isValidWeight(row, col);
				stallTurn.ValidatedWeight = weightValid; //NOTE: this forces recalc of deltas and Avg, don't do this with each character
				return weightValid;
			}
			// With cow validation off, every remaining column passes.
			if(!validatingCows){ return true; }
			if(mappingName.Equals("cow")){
				bool cowValid = isValidCow(row, col);
				// A valid cow is stamped with this milking, so entering it again in another row
				// raises the duplicate prompt.
				if (cowValid) {
                    try {
                        UInt32 id = UInt32.Parse(this[row, col].ToString());
                        if (herdIndex.ContainsKey(id)) {
                            Cow cow = (Cow)herdIndex[id];
                            cow.Milking = model.milking;
                            herdIndex[id] = cow;
                        }
                    } catch (Exception) { }
				}	
				// Prompts may have taken the focus, and the grid needs it back to receive keys.
				Focus();
				return cowValid;
            }
			return true;
		}

        /// <summary>
        /// Empty text passes. Otherwise the auto decimal may rewrite the text before it is parsed
        /// with the invariant culture: 456 becomes 45.6, and with a maximum of 40 it is rejected
        /// with a sound and a message. Text that does not parse is rejected with the parse error.
        /// </summary>
        private bool isValidWeight(int row, int col) {
            string text = this[row, col].ToString();
            if (text.Equals("")) {
                return true;
            }
            if (lastDigitAutoDecimal) {
	            text = getAutoDecimalValue(text);
	            this[row, col] = text;
            }
            try {
                float weight = (float) double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                if (maxWtLimit > 0.0f && weight > maxWtLimit) {
                    Sound.Sounds.PlayIfPresent("NoNotThisCow");
					MessageBox.Show(text+" > "+maxWtLimit, caption);
					Focus();
                    return false;
				}
            } catch (Exception exc) {
                Sound.Sounds.PlayIfPresent("NoNotThisCow");
                MessageBox.Show(exc.Message, Translator.XL2("Exception"));
                Focus();
                return false;
            }
			return true;
		}

        /// <summary>
        /// Yes marks the row Fresh and persists the side, so isValidCow skips this prompt for the
        /// row afterwards. The cow's dry state in the index is left unchanged.
        /// </summary>
        private bool isDryCowFreshOrIDWrong(Cow cow, int row) {
            string text = cowDryMessagePrefix + cow.Id + cowDryMessageSuffix;
            DialogResult result = MessageBox.Show(text, caption, twoButtons, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (result == DialogResult.Yes) {
                ((StallTurn)model[row]).eventRemark = "Fresh";
                model.persistSide(model.getSelectedSide());  // Replaces the corresponding cell if it already exists
                model.logValidationError(cow.Id.ToString(), "Marked as Fresh");
                return true;
            }
            model.logValidationError(cow.Id.ToString(), "Cow is Dry");
            return false;
        }

        /// <summary>
        /// An Add remark on the row means the cow was already accepted. Yes marks the row Add,
        /// persists, logs and adds the cow to herdIndex with this milking; No logs the choice and
        /// fails.
        /// </summary>
        private bool isNewCowToAddOrWrongId(string cowid, int row) {
            //Has Add label already been selected?
            if (((StallTurn)model[row]).eventRemark.Equals("Add")) { return true; }
            //Not in herd, but maybe new?
            string text = notInHerdMessagePrefix + cowid + notInHerdMessageSuffix;
            DialogResult result = MessageBox.Show(text, caption, twoButtons, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (result == DialogResult.Yes) {
                ((StallTurn)model[row]).eventRemark = "Add";
                model.persistSide(model.getSelectedSide());  // Replaces the corresponding cell if it already exists
                model.logValidationError(cowid, "Not in Herd (Added)");
                addNewCowsToValidationIndex(cowid, model.milking.ToString()); // Don't trust value from RFID reader
                return true;
            }
            model.logValidationError(cowid, "Not in Herd (Not Added)");
            return false; // must alter/clear out cell value
        }

        /// <summary>
        /// A Dup remark accepts without asking. Yes marks the row Dup and persists the side, and
        /// unlike the other prompts nothing is logged.
        /// </summary>
        private bool isIDWrongOrCowADuplicate(string cowid, int row) {
            //Has dup label already been selected?
            if (((StallTurn)model[row]).eventRemark.Equals("Dup")) { return true; }
            string text = dupCowMessagePrefix + cowid + dupCowMessageSuffix;
            DialogResult result = MessageBox.Show(text, caption, twoButtons, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (result == DialogResult.Yes) {
                ((StallTurn)model[row]).eventRemark = "Dup";
                model.persistSide(model.getSelectedSide());  // Replaces the corresponding cell if it already exists
                return true;
            }
            return false; // must alter/clear out cell value
        }

        /// <summary>
        /// Empty text or a missing herd index passes. A known cow may play its flag sound, then
        /// faces the duplicate check if already seen this milking, then the dry check unless the
        /// row is marked Fresh. An unknown id goes to the add prompt, and a non-numeric id is
        /// logged and treated as unknown.
        /// </summary>
        private bool isValidCow(int row, int col) {
            string text = this[row, col].ToString();
            if (text.Equals("")) {
                return true;
            }
            if (herdIndex == null) {
                return true; // changing application to CAR "manual", we can test with Cow PC data imported
            }
            UInt32 id = 0;
            bool contains = false;
            try {
                id = UInt32.Parse(text);
                contains = herdIndex.ContainsKey(id);
            } catch (Exception exc) {
                Nwc.XmlRpc.Logger.Delegate(exc.Message, Nwc.XmlRpc.LogLevel.Information);
            }
            if (contains) {
                Cow cow = (Cow)herdIndex[id];
				// play sound based on flag
                if (cow.Flagged) {
                    Sound.Sounds.PlayNWait("YesYouWantThisCow");
                }
                // A milking equal to the model's means this cow was already entered in this
                // milking.
                if (cow.Milking == model.milking && !isIDWrongOrCowADuplicate(text, row)) {
                    return false; // Off-by-one program doesn't make this foolproof, so check for a duplicate.
                }
				bool fresh = false;
				try{
					fresh = ((StallTurn)model[row]).eventRemark.Equals("Fresh");
				}catch(Exception){}
                if (cow.Dry && !fresh) {
                    if (!isDryCowFreshOrIDWrong(cow, row)){
                        return false;
                    }
                }
            } else {
                if (!isNewCowToAddOrWrongId(text, row)){
                    return false;
                }
            }
            return true; // Our cow passed all tests, continue to next cell.
        }
    }
}
