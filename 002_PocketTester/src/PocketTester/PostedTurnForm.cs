/*
 * Displays a MilkTestModel in a DataGrid whose columns map to its Stall, Cow, Weight, Sample, Pen
 * and SickCode members. The caller assigns dataSource, shows the form, and afterwards reads unzap
 * and delete. In an editable form, moving onto the CAR column opens a picker chosen by the car
 * string and writes the picked code into that row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketTester
{
	/// <summary>
	/// Shows one turn (a one-side MilkTestModel). Editable: cows, weights, samples and pens are
	/// edited in place and a CAR cell opens the CAR picker; Done closes. Otherwise the turn is
	/// read-only and Unzap or Delete set unzap or delete and close.
	/// </summary>
	public class PostedTurnForm : System.Windows.Forms.Form
	{
		public bool unzap = false;
		public bool delete = false;

		private bool editable;
		private string car;
		private MilkTestModel model;
		private System.Windows.Forms.DataGrid dataGridTurn;
		private System.Windows.Forms.DataGridTableStyle turnTableStyle;
		private System.Windows.Forms.Button buttonDone;
		private System.Windows.Forms.Button buttonUnzap;
		private System.Windows.Forms.Button buttonDelete;

		public PostedTurnForm(bool editable, string title, int side, string car)
		{
			// Must be set before InitializeComponent, because addColumn reads it to make the Cow
			// to Pen columns read-only when not editable.
			this.editable = editable;
			this.car = car;
			InitializeComponent();
			// A negative side omits the suffix; side 0 is shown as Side 1.
			this.Text = Translator.XL2(title) + (side >= 0 ? " - " + Translator.XL2("Side") + " " + (side + 1) : "");
			dataGridTurn.ReadOnly = !editable;
			buttonUnzap.Visible = !editable;
			buttonDelete.Visible = !editable;
			buttonDone.Text = Translator.XL2(editable ? "Done" : "Close");
		}

		public MilkTestModel dataSource
		{
			get { return model; }
			set { model = value; dataGridTurn.DataSource = value; }
		}

		private void addColumn(string header, string mappingName, int width, bool readOnly)
		{
			DataGridTextBoxColumn column = new DataGridTextBoxColumn();
			column.HeaderText = Translator.XL2(header);
			column.MappingName = mappingName;
			column.NullText = "";
			column.Width = width;
			column.ReadOnly = readOnly;
			turnTableStyle.GridColumnStyles.Add(column);
		}

		private void InitializeComponent()
		{
			this.dataGridTurn = new System.Windows.Forms.DataGrid();
			this.turnTableStyle = new System.Windows.Forms.DataGridTableStyle();
			this.buttonDone = new System.Windows.Forms.Button();
			this.buttonUnzap = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();

			this.turnTableStyle.MappingName = "MilkTestModel";
			this.turnTableStyle.RowHeadersVisible = false;
			addColumn("Stall", "Stall", 30, true);
			addColumn("Cow", "Cow", 50, !editable);
			addColumn("Weight", "Weight", 43, !editable);
			addColumn("Sample", "Sample", 43, !editable);
			addColumn("Pen", "Pen", 30, !editable);
			addColumn("CAR", "SickCode", 34, true);

			this.dataGridTurn.Location = new System.Drawing.Point(0, 0);
			this.dataGridTurn.Size = new System.Drawing.Size(240, 266);
			this.dataGridTurn.RowHeadersVisible = false;
			this.dataGridTurn.TableStyles.Add(this.turnTableStyle);
			this.dataGridTurn.CurrentCellChanged += new System.EventHandler(this.dataGridTurn_CurrentCellChanged);

			this.buttonDone.Location = new System.Drawing.Point(158, 270);
			this.buttonDone.Size = new System.Drawing.Size(80, 22);
			this.buttonDone.Click += new System.EventHandler(this.buttonDone_Click);

			this.buttonUnzap.Location = new System.Drawing.Point(2, 270);
			this.buttonUnzap.Size = new System.Drawing.Size(72, 22);
			this.buttonUnzap.Text = Translator.XL2("Unzap");
			this.buttonUnzap.Click += new System.EventHandler(this.buttonUnzap_Click);

			this.buttonDelete.Location = new System.Drawing.Point(80, 270);
			this.buttonDelete.Size = new System.Drawing.Size(72, 22);
			this.buttonDelete.Text = Translator.XL2("Delete");
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);

			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Controls.Add(this.dataGridTurn);
			this.Controls.Add(this.buttonDone);
			this.Controls.Add(this.buttonUnzap);
			this.Controls.Add(this.buttonDelete);
		}

		/// <summary>
		/// In an editable turn a CAR cell is filled from the CAR picker of the Setup's CAR list.
		/// </summary>
		private void dataGridTurn_CurrentCellChanged(object sender, System.EventArgs e)
		{
			DataGridCell cell = dataGridTurn.CurrentCell;
			// The CAR column is read-only, so this picker is the only way its cell changes.
			if (!editable || model == null || !turnTableStyle.GridColumnStyles[cell.ColumnNumber].MappingName.Equals("SickCode"))
				return;
			string code = null;
			// Only "ata" and "mndhi", in any case, open a picker. Any other value leaves code null
			// and the cell unchanged.
			if (car.ToLower().Equals("ata"))
			{
				SickCodesForm scf = new SickCodesForm();
				scf.ShowDialog();
				code = scf.selectedCode;
				scf.Dispose();
			}
			else if (car.ToLower().Equals("mndhi"))
			{
				SickCodesForm_MN scf = new SickCodesForm_MN();
				scf.ShowDialog();
				code = scf.selectedCode;
				scf.Dispose();
			}
			// The row number indexes stalls of side 0 of the model. Invalidate repaints the grid
			// so the new code shows.
			if (code != null) model.getStallTurn(0, cell.RowNumber).SickCode = code;
			dataGridTurn.Invalidate();
		}

		private void buttonDone_Click(object sender, System.EventArgs e)
		{
			// ends an edit still open in a cell
			dataGridTurn.CurrentCell = new DataGridCell(dataGridTurn.CurrentCell.RowNumber, 0);
			Close();
		}

		private void buttonUnzap_Click(object sender, System.EventArgs e)
		{
			unzap = true;
			Close();
		}

		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			delete = true;
			Close();
		}
	}
}
