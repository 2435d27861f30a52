/*
 * Binds a BreedingGridModel to a grid through one table style whose columns name Breeding
 * properties, with translated headers and dates in short form. The editable flag picks the grid's
 * mode and which buttons show. Each action button only records the choice in a public flag and
 * closes, so acting on the set is left to the caller.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CowCardAxim
{
	/// <summary>
	/// Shows one breeding set in a BreedingGridRaw. Editable (a posted set): the cells are
	/// edited in place in breedingGridModel, and Zap asks for the set to be zapped. Read-only (a
	/// zapped set): Unzap or Delete. Exit only closes. The caller sets breedingGridModel before
	/// ShowDialog and reads zap, unzap and delete afterwards.
	/// </summary>
	public class BreedingSetViewForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Read only in OnLoad, so it has to be set before the form loads to reach the grid.
		/// </summary>
		public BreedingGridModel breedingGridModel;
		/// <summary>
		/// Each flag is set only by its own button, which then closes the form.
		/// </summary>
		public bool zap = false;
		public bool unzap = false;
		public bool delete = false;

		private BreedingGridRaw grid;
		private System.Windows.Forms.Button buttonZap;
		private System.Windows.Forms.Button buttonUnzap;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Button buttonExit;
		private bool editable;

		public BreedingSetViewForm(bool editable, string title, ArrayList bredcodeList)
		{
			this.editable = editable;
			// The grid is made before InitializeComponent, which sets its layout and adds it to
			// the form and needs it to exist.
			grid = new BreedingGridRaw(editable);
			grid.BredCodeList = bredcodeList;
			InitializeComponent();
			this.Text = title;

			DataGridTableStyle style = new DataGridTableStyle();
			// Must equal the list name the model reports (its class name), or the grid ignores
			// this style.
			style.MappingName = "BreedingGridModel";
			// Cells are changed through the editors BreedingGridRaw opens on a tap.
			style.ReadOnly = true;
			// The first name of each column is a Breeding property read by name, so renaming a
			// property empties its column.
			addColumn(style, "Row", "Row", 25);
			addColumn(style, "ID", "Id", 45);
			addColumn(style, "Sire", "Sire", 60);
			addColumn(style, "BredCode", "BC", 25);
			addColumn(style, "Tech", "TC", 25);
			addColumn(style, "EventDate", "Date", 70);
			addColumn(style, "Remark", "Remark", 45);
			addColumn(style, "ScanMethod", "Scan", 30);
			addColumn(style, "ScanDate", "Scanned", 110);
			grid.TableStyles.Add(style);

			// Zap and Unzap share one spot, so only one of them is ever visible.
			buttonZap.Visible = editable;
			buttonUnzap.Visible = !editable;
			buttonDelete.Visible = !editable;
		}

		private void addColumn(DataGridTableStyle style, string mappingName, string header, int width)
		{
			DataGridTextBoxColumn column = new DataGridTextBoxColumn();
			column.MappingName = mappingName;
			column.HeaderText = Translation.Translator.XL2(header);
			column.NullText = "";
			column.Width = width;
			// Matches EventDate and ScanDate, shown with the "d" short date pattern.
			if (mappingName.EndsWith("Date"))
				column.Format = "d";
			style.GridColumnStyles.Add(column);
			// Mono's grid opens a text box on the current cell, which would show a value from
			// before an edit; the cells are shown as they are.
			column.TextBox.VisibleChanged += new EventHandler(hideCellEditor);
		}

		private void hideCellEditor(object sender, EventArgs e)
		{
			((Control)sender).Visible = false;
		}

		protected override void OnLoad(EventArgs e)
		{
			grid.DataSource = breedingGridModel;
			base.OnLoad(e);
		}

		private void buttonZap_Click(object sender, EventArgs e)
		{
			zap = true;
			Close();
		}

		private void buttonUnzap_Click(object sender, EventArgs e)
		{
			unzap = true;
			Close();
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			delete = true;
			Close();
		}

		private void buttonExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.buttonZap = new System.Windows.Forms.Button();
			this.buttonUnzap = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonExit = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// grid
			//
			this.grid.Location = new System.Drawing.Point(0, 0);
			this.grid.Size = new System.Drawing.Size(240, 264);
			this.grid.RowHeadersVisible = false;
			this.grid.BackgroundColor = System.Drawing.Color.FromArgb(128, 128, 128);
			//
			// buttonZap
			//
			this.buttonZap.Location = new System.Drawing.Point(2, 268);
			this.buttonZap.Size = new System.Drawing.Size(76, 22);
			this.buttonZap.Text = Translation.Translator.XL2("Zap");
			this.buttonZap.Click += new System.EventHandler(this.buttonZap_Click);
			//
			// buttonUnzap
			//
			this.buttonUnzap.Location = new System.Drawing.Point(2, 268);
			this.buttonUnzap.Size = new System.Drawing.Size(76, 22);
			this.buttonUnzap.Text = Translation.Translator.XL2("Unzap");
			this.buttonUnzap.Click += new System.EventHandler(this.buttonUnzap_Click);
			//
			// buttonDelete
			//
			this.buttonDelete.Location = new System.Drawing.Point(82, 268);
			this.buttonDelete.Size = new System.Drawing.Size(76, 22);
			this.buttonDelete.Text = Translation.Translator.XL2("Delete");
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			//
			// buttonExit
			//
			this.buttonExit.Location = new System.Drawing.Point(162, 268);
			this.buttonExit.Size = new System.Drawing.Size(76, 22);
			this.buttonExit.Text = Translation.Translator.XL2("Exit");
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			//
			// BreedingSetViewForm
			//
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.grid);
			this.Controls.Add(this.buttonZap);
			this.Controls.Add(this.buttonUnzap);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonExit);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
