using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Translation;

namespace CowCardAxim
{
	/// <summary>
	/// Chooses one of the herds saved in the data folder (each a herd file with its tables, see
	/// Herd.cs), shown as dairy name, herd code and path.
	/// </summary>
	public class HerdSelectorForm : System.Windows.Forms.Form
	{
		private DataGrid dataGridHerds;
		private Button buttonOK, buttonCancel;
		private HerdGridModel herds;
		public HerdSelectorItem selected;

		public HerdSelectorForm(HerdGridModel herds)
		{
			this.herds = herds;
			this.dataGridHerds = new DataGrid();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			this.dataGridHerds.Location = new Point(2, 2);
			this.dataGridHerds.Size = new Size(236, 254);
			this.dataGridHerds.RowHeadersVisible = false;
			this.dataGridHerds.ReadOnly = true;
			this.dataGridHerds.CaptionVisible = false;
			this.dataGridHerds.DataSource = herds;
			this.buttonCancel.Location = new Point(8, 264);
			this.buttonCancel.Size = new Size(72, 24);
			this.buttonCancel.Text = Translator.XL2("Cancel");
			this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
			this.buttonOK.Location = new Point(160, 264);
			this.buttonOK.Size = new Size(72, 24);
			this.buttonOK.Text = Translator.XL2("OK");
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = Color.SteelBlue;
			this.ClientSize = new Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.dataGridHerds);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Text = Translator.XL2("Select Herd");
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The herd to work with from the folder dir: the user chooses when it holds more than one
		/// herd (or always, for the Select Herd item). null when it holds none or the user cancels.
		/// </summary>
		public static Herd chooseHerd(string dir, bool always)
		{
			ArrayList items = new ArrayList();
			if (Directory.Exists(dir))
			{
				foreach (string file in Directory.GetFiles(dir, "*.HRD"))
				{
					string tables = Path.ChangeExtension(file, ".XML");
					if (!File.Exists(tables))
						continue;
					Hashtable t = (Hashtable)Prevayler.Transaction.dePersistXmlFile(tables)[0];
					items.Add(new HerdSelectorItem((string)t["dairyName"], (string)t["herdId"], file));
				}
			}
			if (items.Count < 2 && !always)
				return Herd.open(dir);
			if (items.Count == 0)
				return null;
			items.Sort();
			HerdSelectorForm form = new HerdSelectorForm(new HerdGridModel((HerdSelectorItem[])items.ToArray(typeof(HerdSelectorItem))));
			form.ShowDialog();
			HerdSelectorItem chosen = form.selected;
			form.Dispose();
			return chosen == null ? null : new Herd(chosen.Path);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			selected = (HerdSelectorItem)herds[dataGridHerds.CurrentRowIndex];
			Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			selected = null;
			Close();
		}
	}
}
