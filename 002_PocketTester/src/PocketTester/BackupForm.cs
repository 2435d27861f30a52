/*
 * Displays a full-screen status panel with one centred yellow label. With no buttons and no
 * control box it offers the user no way to close it, so the code that showed it must close it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketTester
{
	/// <summary>
	/// Shown, not modal, while the program copies itself and its CABs to the storage card.
	/// </summary>
	public class BackupForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelBackup;

		public BackupForm()
		{
			this.labelBackup = new System.Windows.Forms.Label();
			this.labelBackup.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.labelBackup.ForeColor = System.Drawing.Color.Yellow;
			this.labelBackup.Location = new System.Drawing.Point(10, 100);
			this.labelBackup.Size = new System.Drawing.Size(220, 60);
			// Passed through Translator.XL2 like other UI text.
			this.labelBackup.Text = Translator.XL2("Backing up to the storage card...");
			this.labelBackup.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.labelBackup);
			this.Text = "Backup";
		}
	}
}
