/*
 * A small modal picker. The constructor lays out an optional prompt, a list box and OK/Cancel
 * buttons, and setChoices fills the list. The caller reads pickedChoice after ShowDialog returns.
 * ShowDialog clears pickedChoice first, so a pick from an earlier showing never survives. OK or a
 * double-click stores the selected item and closes; Cancel stores null and closes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CowCardAxim
{
	/// <summary>
	/// Lets the user pick one of a list of choices. pickedChoice is the item picked, or null when
	/// the dialog was cancelled (Cancel is offered only when cancelAllowed).
	/// </summary>
	public class ItemSelector : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelPrompt;
		private System.Windows.Forms.ListBox listBoxChoices;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public object pickedChoice = null;

		/// <param name="fontSize">font size of the choices</param>
		/// <param name="visibleChoices">number of choices seen at once</param>
		/// <param name="choiceHeight">height of one choice in pixels</param>
		public ItemSelector(string title, string prompt, int fontSize, int visibleChoices, int choiceHeight, bool cancelAllowed)
		{
			this.labelPrompt = new System.Windows.Forms.Label();
			this.listBoxChoices = new System.Windows.Forms.ListBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();

			// top is where the list box starts: 2 with no prompt, or 40 when the 36-pixel prompt
			// label takes its place.
			int top = 2;
			if (prompt != null)
			{
				this.labelPrompt.ForeColor = System.Drawing.Color.White;
				this.labelPrompt.Location = new System.Drawing.Point(2, top);
				this.labelPrompt.Size = new System.Drawing.Size(236, 36);
				this.labelPrompt.Text = prompt;
				this.Controls.Add(this.labelPrompt);
				top += 38;
			}
			this.listBoxChoices.Font = new System.Drawing.Font("Tahoma", fontSize, System.Drawing.FontStyle.Regular);
			// With IntegralHeight off, the list keeps the exact computed height instead of
			// snapping to whole rows.
			this.listBoxChoices.IntegralHeight = false;
			this.listBoxChoices.ItemHeight = choiceHeight;
			this.listBoxChoices.Location = new System.Drawing.Point(2, top);
			// The list is visibleChoices rows plus 4 pixels of border, but its bottom never goes
			// past 264, above the buttons at 268. For example, 10 rows of 30 with a prompt gives
			// min(304, 290-26-40) = 224.
			this.listBoxChoices.Size = new System.Drawing.Size(236, Math.Min(visibleChoices * choiceHeight + 4, 290 - 26 - top));
			// A double-click counts as OK. It reaches the same handler, which does nothing when no
			// row is selected.
			this.listBoxChoices.DoubleClick += new System.EventHandler(this.buttonOK_Click);
			this.Controls.Add(this.listBoxChoices);

			this.buttonOK.Location = new System.Drawing.Point(2, 268);
			this.buttonOK.Size = new System.Drawing.Size(80, 22);
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			this.Controls.Add(this.buttonOK);

			this.buttonCancel.Location = new System.Drawing.Point(158, 268);
			this.buttonCancel.Size = new System.Drawing.Size(80, 22);
			this.buttonCancel.Text = "Cancel";
			// Cancel is hidden rather than left out, so without cancelAllowed the dialog's own
			// controls can close it only through a selected choice.
			this.buttonCancel.Visible = cancelAllowed;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			this.Controls.Add(this.buttonCancel);

			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = title;
		}

		public void setChoices(IList choices)
		{
			listBoxChoices.Items.Clear();
			foreach (object choice in choices)
				listBoxChoices.Items.Add(choice);
		}

		public new DialogResult ShowDialog()
		{
			pickedChoice = null;
			return base.ShowDialog();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// With nothing selected the dialog stays open and pickedChoice stays null.
			if (listBoxChoices.SelectedItem == null) return;
			pickedChoice = listBoxChoices.SelectedItem;
			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			pickedChoice = null;
			Close();
		}
	}
}
