/*
 * A dialog for editing a list of text lines: the caller fills it with setList, shows it, then
 * reads accepted and, if true, getList. The list box itself holds the working copy, so Change and
 * Delete act on its items and getList reads them back. Picking a line copies it into the text box,
 * and Change writes the box's text over the picked line. OK and Cancel only set accepted and close
 * the form.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CowCardAxim
{
	/// <summary>
	/// Edits a list of text lines: pick a line, change it in the box below, or delete it. getList
	/// gives the edited lines once OK has set accepted.
	/// </summary>
	public class EditListForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox listBoxLines;
		private System.Windows.Forms.TextBox textBoxLine;
		private System.Windows.Forms.Button buttonChange;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Starts false and is set only by OK or Cancel, so a form closed any other way reads as
		/// not accepted.
		/// </summary>
		public bool accepted;

		public EditListForm()
		{
			this.listBoxLines = new System.Windows.Forms.ListBox();
			this.textBoxLine = new System.Windows.Forms.TextBox();
			this.buttonChange = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.listBoxLines.Location = new System.Drawing.Point(2, 2);
			this.listBoxLines.Size = new System.Drawing.Size(236, 202);
			this.listBoxLines.HorizontalScrollbar = true;
			this.listBoxLines.SelectedIndexChanged += new System.EventHandler(this.listBoxLines_SelectedIndexChanged);
			this.textBoxLine.Location = new System.Drawing.Point(2, 208);
			this.textBoxLine.Size = new System.Drawing.Size(236, 21);
			this.buttonChange.Location = new System.Drawing.Point(2, 234);
			this.buttonChange.Size = new System.Drawing.Size(72, 24);
			this.buttonChange.Text = Translation.Translator.XL2("Change");
			this.buttonChange.Click += new System.EventHandler(this.buttonChange_Click);
			this.buttonDelete.Location = new System.Drawing.Point(84, 234);
			this.buttonDelete.Size = new System.Drawing.Size(72, 24);
			this.buttonDelete.Text = Translation.Translator.XL2("Delete");
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			this.buttonCancel.Location = new System.Drawing.Point(2, 264);
			this.buttonCancel.Size = new System.Drawing.Size(72, 24);
			this.buttonCancel.Text = Translation.Translator.XL2("Cancel");
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			this.buttonOK.Location = new System.Drawing.Point(166, 264);
			this.buttonOK.Size = new System.Drawing.Size(72, 24);
			this.buttonOK.Text = Translation.Translator.XL2("OK");
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// Positions and sizes above are given at 96 DPI and are scaled to the screen's DPI.
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			// Without the title-bar control box, the form is left through Cancel or OK, which set
			// accepted.
			this.ControlBox = false;
			this.Controls.Add(this.listBoxLines);
			this.Controls.Add(this.textBoxLine);
			this.Controls.Add(this.buttonChange);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Text = Translation.Translator.XL2("Edit List");
		}

		public void setList(ArrayList list)
		{
			listBoxLines.Items.Clear();
			// Copies the caller's items into the list box, so edits never change the caller's
			// list.
			listBoxLines.Items.AddRange(list.ToArray());
		}

		public ArrayList getList()
		{
			// A new list of the list box's current lines, with changes and deletions applied.
			return new ArrayList(listBoxLines.Items);
		}

		private void listBoxLines_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when no line is picked; SelectedItem would then be null.
			if (listBoxLines.SelectedIndex != -1)
				textBoxLine.Text = listBoxLines.SelectedItem.ToString();
		}

		private void buttonChange_Click(object sender, System.EventArgs e)
		{
			// Replaces the line in place at the same position, and an empty text box gives an
			// empty line.
			if (listBoxLines.SelectedIndex != -1)
				listBoxLines.Items[listBoxLines.SelectedIndex] = textBoxLine.Text;
		}

		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			// Without a picked line, Delete does nothing.
			if (listBoxLines.SelectedIndex != -1)
				listBoxLines.Items.RemoveAt(listBoxLines.SelectedIndex);
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			accepted = true;
			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			accepted = false;
			Close();
		}
	}
}
