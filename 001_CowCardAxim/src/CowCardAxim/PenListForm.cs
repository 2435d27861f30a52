/*
 * A pen picker that closes itself as soon as a row is selected. setPens fills the rows,
 * OnVisibleChanged resets canceled and the selection each time the form appears, and getPen maps
 * the selected row back to its pen. canceled stays true unless a row is picked.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CowCardAxim
{
	/// <summary>
	/// Picks a pen from the list given to setPens; picking a row closes the form.
	/// </summary>
	public class PenListForm : System.Windows.Forms.Form
	{
		private ListBox listBoxPens;
		private Button buttonCancel;
		private IList pens;

		public bool canceled = true;

		public PenListForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// labels[i], when given, is shown after pens[i].
		/// </summary>
		public void setPens(IList pens, ArrayList labels)
		{
			this.pens = pens;
			listBoxPens.Items.Clear();
			for (int i = 0; i < pens.Count; i++)
			{
				string label = (labels != null && i < labels.Count) ? " - " + labels[i] : "";
				listBoxPens.Items.Add(pens[i] + label);
			}
		}

		public int getPen()
		{
			// Call this only after a pick, since the selected row indexes pens directly.
			return Convert.ToInt32(pens[listBoxPens.SelectedIndex]);
		}

		/// <summary>
		/// The form is kept and shown again for each cow, so every showing starts unpicked.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible)
			{
				canceled = true;
				// Setting the index to -1 raises SelectedIndexChanged, whose handler returns at
				// once on -1, so the reset does not close the form.
				listBoxPens.SelectedIndex = -1;
			}
		}

		private void listBoxPens_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (listBoxPens.SelectedIndex == -1)
				return;
			canceled = false;
			Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			canceled = true;
			Close();
		}

		private void InitializeComponent()
		{
			this.listBoxPens = new ListBox();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			this.listBoxPens.Font = new Font("Tahoma", 12F, FontStyle.Bold);
			this.listBoxPens.Location = new Point(0, 0);
			this.listBoxPens.Size = new Size(240, 254);
			this.listBoxPens.SelectedIndexChanged += new EventHandler(this.listBoxPens_SelectedIndexChanged);
			this.buttonCancel.Location = new Point(2, 262);
			this.buttonCancel.Size = new Size(236, 30);
			this.buttonCancel.Text = Translation.Translator.XL2("Cancel");
			this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.listBoxPens);
			this.Controls.Add(this.buttonCancel);
			this.Name = "PenListForm";
			this.Text = Translation.Translator.XL2("Select Pen");
			this.ResumeLayout(false);
		}
	}
}
