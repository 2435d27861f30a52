/*
 * A file picker over a list the caller supplies. setFiles stores the FileInfo array and lists each
 * file's name in the same order, so a list box index maps straight back to files. Open copies the
 * selected FileInfo into selectedFileInfo and closes; Cancel sets it to null. The caller reads
 * selectedFileInfo after the dialog closes.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace CowCardAxim
{
	/// <summary>
	/// Picks one of the files handed in. selectedFileInfo stays null on Cancel.
	/// </summary>
	public class OpenFileDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox listBoxFiles;
		private System.Windows.Forms.Button buttonOpen;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// files matches the list box rows index for index, so setFiles must run before Open is
		/// pressed.
		/// </summary>
		private FileInfo[] files;
		public FileInfo selectedFileInfo;

		public OpenFileDialog()
		{
			this.listBoxFiles = new System.Windows.Forms.ListBox();
			this.buttonOpen = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.listBoxFiles.Location = new System.Drawing.Point(2, 2);
			this.listBoxFiles.Size = new System.Drawing.Size(236, 254);
			this.buttonOpen.Location = new System.Drawing.Point(160, 264);
			this.buttonOpen.Size = new System.Drawing.Size(72, 24);
			this.buttonOpen.Text = Translation.Translator.XL2("Open");
			this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
			this.buttonCancel.Location = new System.Drawing.Point(8, 264);
			this.buttonCancel.Size = new System.Drawing.Size(72, 24);
			this.buttonCancel.Text = Translation.Translator.XL2("Cancel");
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.listBoxFiles);
			this.Controls.Add(this.buttonOpen);
			this.Controls.Add(this.buttonCancel);
			this.Text = Translation.Translator.XL2("Open File");
		}

		public void setFiles(FileInfo[] files)
		{
			this.files = files;
			listBoxFiles.Items.Clear();
			for (int i = 0; i < files.Length; i++)
			{
				listBoxFiles.Items.Add(files[i].Name);
			}
		}

		private void buttonOpen_Click(object sender, System.EventArgs e)
		{
			// Open with no row selected does nothing, and the dialog stays open.
			if (listBoxFiles.SelectedIndex == -1) return;
			selectedFileInfo = files[listBoxFiles.SelectedIndex];
			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Cancel clears any earlier pick, because the shown code never resets the field when
			// the dialog is shown again.
			selectedFileInfo = null;
			Close();
		}
	}
}
