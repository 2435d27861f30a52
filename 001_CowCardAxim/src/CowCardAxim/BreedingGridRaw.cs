using System;
using System.Collections;
using System.Windows.Forms;
using Translation;

namespace CowCardAxim
{
	/// <summary>
	/// The breeding raw grid adds editing capabilities
	/// to the raw grid, via screen editors that come up when a cell
	/// is clicked.
	/// </summary>
	public class BreedingGridRaw : System.Windows.Forms.DataGrid
	{
		private ArrayList bredcodelist;
		public ArrayList BredCodeList
		{
			get {return bredcodelist;}
			set {bredcodelist = value;}
		}
		protected bool editable = true;
		public BreedingGridRaw(bool editable)
		{
			this.editable = editable;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.Click +=new EventHandler(clickHandler);

		}

		/// <summary>
		/// The user can subclass this method, presumably to present a special editor
		/// for breeding and other codes.  In this default version. a generic text editor form is used.
		/// </summary>
		protected virtual void clickCurrentCell()
		{	
			DataGridCell cell = this.CurrentCell;
			int r = cell.RowNumber;
			int c = this.CurrentCell.ColumnNumber;
			// Read-only grids ignore clicks.
			if (!editable)
			{
				return;
			}
			string columnMappingName = "";
			string header = "";
			try
			{
				// If the lookup fails, the name stays empty and the generic text editor is used.
				columnMappingName = this.TableStyles[0].GridColumnStyles[c].MappingName.ToLower();
			}
			catch (Exception) {};
			string s = this[r,c].ToString();
			try
			{
				header = this.TableStyles[0].GridColumnStyles[c].HeaderText;
			}
			catch (Exception) {};
			if (columnMappingName != null && columnMappingName.Equals("bredcode"))
			{
				BreedingCodesForm codesForm = new BreedingCodesForm(bredcodelist);
				codesForm.ShowDialog();
				if (!codesForm.canceled)
				{
					s = codesForm.getBreedingCode();
				}
				codesForm.Dispose();
			}
			// Technician guided selection.
			else if (columnMappingName != null && columnMappingName.Equals("tech"))
			{
				ArrayList technicians = new ArrayList();

				try
				{
					// Entries are taken from index 1 onward. When that leaves nothing, a plain
					// number box is shown instead.
					for (int i = 1; i < Services.herd.overhead.techList.Count; i++)
					{
						technicians.Add(Services.herd.overhead.techList[i]);
					}
				}
				catch (Exception) {}
				if (technicians.Count > 0)
				{
					ItemSelector technicianSelector = new ItemSelector("Select Technician",null,10,10,24,true);
					technicianSelector.setChoices(technicians);
					technicianSelector.ShowDialog();
					if (technicianSelector.pickedChoice != null)
					{
						// Only the text before the first space is kept, or all of a text without one.
						string t = technicianSelector.pickedChoice.ToString().Split(' ')[0].Trim();
						s = t;
					}
					technicianSelector.Dispose ();
				}
				// Otherwise, edit is just a generic number box.
				else
				{
					InitNumberForm inf = new InitNumberForm();
					inf.Text = header;
					inf.setText(s);
					inf.ShowDialog();
					s = inf.getText();
					inf.Dispose(); 
				}
			}
			else
				if (columnMappingName != null
					&& (	columnMappingName.Equals("scandate") 
					||  columnMappingName.Equals("eventdate") )
					)
			{
				// Date cells cannot be edited here and are left unchanged.
				MsgBox.Show("Sorry, date editing is not available at this time.","Error!");
				return;	// Do nothing.
			}
			else
			{
				// Eventcode cells get a number-only editor; all other columns get free text.
				bool numeric = (columnMappingName != null 
					&& (columnMappingName.Equals("tech") 
					|| columnMappingName.Equals("eventcode")
					)
					);
				if (numeric)
				{
					InitNumberForm inf = new InitNumberForm();
					inf.Text = header;
					inf.setText(s);
					inf.ShowDialog();
					s = inf.getText();
					inf.Dispose();
				}
				else
				{
					InitTextForm itf = new InitTextForm();
					itf.Text = header;
					itf.setText(s);
					itf.ShowDialog();
					s = itf.getText();
					itf.Dispose();
				}
			}
			// An empty result leaves the cell as it was, so these editors cannot blank a cell. A
			// canceled breeding code writes the old value back.
			if (!s.Equals(string.Empty))
			{
				this[r,c] = s;
				this.selectCell(r,c);
			}
		}
		public void selectCell(int row, int col)
		{
			try
			{
				this.CurrentCell = new DataGridCell(row,col);
				this.Focus();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message,"Exception");
			}
		}

		public void clickHandler(object sender, EventArgs e)
		{
			clickCurrentCell();
		}
	}
}
