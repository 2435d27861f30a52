/*
 * Collects a sire id for one cow as a modal dialog. Before showing it, the caller sets cowId, sire
 * and the two lists; each time the form becomes visible, OnVisibleChanged rebuilds the label,
 * text, list and quick buttons from them. Every accepting route (quick button, double-click, OK,
 * Enter, Heat Only) goes through pick, which puts the id in the text box and clears canceled.
 * Afterwards the caller checks canceled and reads getId.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CowCardAxim
{
	/// <summary>
	/// Picks the service sire for a cow: a quick-sire button, the sorted sire list, a typed id,
	/// or Heat Only (returned as "HEAT"). The callers may keep one instance, so every showing
	/// starts canceled and shows the current cowId and sire.
	/// </summary>
	public class InitSireIDForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelCow;
		private System.Windows.Forms.TextBox textBoxSire;
		private System.Windows.Forms.Panel panelQuick;
		private System.Windows.Forms.ListBox listBoxSires;
		private System.Windows.Forms.Button buttonHeat;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// Only displayed, and read afresh on each showing, so a change takes effect the next time
		/// the form opens.
		/// </summary>
		public object cowId;
		public object sire;
		public bool canceled = true;

		private ArrayList sortedSireList = new ArrayList();
		private ArrayList siresQuickList = new ArrayList();

		/// <summary>
		/// Write-only; a null list is allowed and leaves the list box or quick panel empty.
		/// </summary>
		public ArrayList SortedSireList
		{
			set {sortedSireList = value;}
		}

		public ArrayList SiresQuickList
		{
			set {siresQuickList = value;}
		}

		public InitSireIDForm()
		{
			InitializeComponent();
		}

		public string getId()
		{
			return textBoxSire.Text.Trim();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				canceled = true;
				this.Text = Translation.Translator.XL2("Sire");
				labelCow.Text = Translation.Translator.XL2("Cow") + " " + (cowId == null ? "" : cowId.ToString());
				textBoxSire.Text = sire == null ? "" : sire.ToString();
				listBoxSires.Items.Clear();
				if (sortedSireList != null)
				{
					foreach (object o in sortedSireList)
						listBoxSires.Items.Add(o);
				}
				panelQuick.Controls.Clear();
				int n = 0;
				if (siresQuickList != null)
				{
					// Two columns of three quick sires.
					foreach (object o in siresQuickList)
					{
						// Quick sires beyond six are dropped. Position example: n = 3 gives column
						// 3 % 2 = 1 and row 3 / 2 = 1, so Location (120, 27).
						if (n == 6)
							break;
						Button b = new Button();
						b.Text = o.ToString();
						b.Size = new Size(115, 22);
						b.Location = new Point(2 + (n % 2) * 118, 2 + (n / 2) * 25);
						b.Click += new EventHandler(quickButton_Click);
						panelQuick.Controls.Add(b);
						n++;
					}
				}
				textBoxSire.Focus();
				textBoxSire.SelectAll();
			}
			base.OnVisibleChanged(e);
		}

		/// <summary>
		/// This is the only place canceled becomes false; the text box keeps the result that getId
		/// returns.
		/// </summary>
		private void pick(string id)
		{
			textBoxSire.Text = id;
			canceled = false;
			Close();
		}

		private void quickButton_Click(object sender, EventArgs e)
		{
			pick(((Button)sender).Text);
		}

		private void listBoxSires_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A single tap only copies the sire into the box for editing; a double-click accepts
			// it.
			if (listBoxSires.SelectedItem != null)
				textBoxSire.Text = listBoxSires.SelectedItem.ToString();
		}

		private void listBoxSires_DoubleClick(object sender, EventArgs e)
		{
			if (listBoxSires.SelectedItem != null)
				pick(listBoxSires.SelectedItem.ToString());
		}

		private void buttonHeat_Click(object sender, EventArgs e)
		{
			pick("HEAT");
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			pick(textBoxSire.Text);
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			canceled = true;
			Close();
		}

		private void textBoxSire_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
				pick(textBoxSire.Text);
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelCow = new System.Windows.Forms.Label();
			this.textBoxSire = new System.Windows.Forms.TextBox();
			this.panelQuick = new System.Windows.Forms.Panel();
			this.listBoxSires = new System.Windows.Forms.ListBox();
			this.buttonHeat = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// labelCow
			//
			this.labelCow.ForeColor = System.Drawing.Color.White;
			this.labelCow.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.labelCow.Location = new System.Drawing.Point(2, 4);
			this.labelCow.Size = new System.Drawing.Size(236, 20);
			//
			// textBoxSire
			//
			this.textBoxSire.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.textBoxSire.Location = new System.Drawing.Point(2, 26);
			this.textBoxSire.Size = new System.Drawing.Size(236, 26);
			this.textBoxSire.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxSire_KeyPress);
			//
			// panelQuick
			//
			this.panelQuick.Location = new System.Drawing.Point(0, 56);
			this.panelQuick.Size = new System.Drawing.Size(240, 78);
			//
			// listBoxSires
			//
			this.listBoxSires.Location = new System.Drawing.Point(2, 136);
			this.listBoxSires.Size = new System.Drawing.Size(236, 126);
			this.listBoxSires.SelectedIndexChanged += new System.EventHandler(this.listBoxSires_SelectedIndexChanged);
			this.listBoxSires.DoubleClick += new System.EventHandler(this.listBoxSires_DoubleClick);
			//
			// buttonHeat
			//
			this.buttonHeat.Location = new System.Drawing.Point(2, 268);
			this.buttonHeat.Size = new System.Drawing.Size(76, 22);
			this.buttonHeat.Text = Translation.Translator.XL2("Heat Only");
			this.buttonHeat.Click += new System.EventHandler(this.buttonHeat_Click);
			//
			// buttonOK
			//
			this.buttonOK.Location = new System.Drawing.Point(82, 268);
			this.buttonOK.Size = new System.Drawing.Size(76, 22);
			this.buttonOK.Text = Translation.Translator.XL2("OK");
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			//
			// buttonCancel
			//
			this.buttonCancel.Location = new System.Drawing.Point(162, 268);
			this.buttonCancel.Size = new System.Drawing.Size(76, 22);
			this.buttonCancel.Text = Translation.Translator.XL2("Cancel");
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			//
			// InitSireIDForm
			//
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.labelCow);
			this.Controls.Add(this.textBoxSire);
			this.Controls.Add(this.panelQuick);
			this.Controls.Add(this.listBoxSires);
			this.Controls.Add(this.buttonHeat);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
