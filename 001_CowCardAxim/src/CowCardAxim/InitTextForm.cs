/*
 * Asks for one line of text in a small dialog: the caller seeds it with setText, shows it, then
 * reads the trimmed answer from getText.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CowCardAxim
{
	/// <summary>
	/// Free-text prompt: a text box and OK (or the Enter key). The caller sets the caption
	/// through Text.
	/// </summary>
	public class InitTextForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.Button buttonOK;

		public InitTextForm()
		{
			InitializeComponent();
		}

		public void setText(string text)
		{
			textBox.Text = text;
			textBox.SelectAll();
		}

		public string getText()
		{
			return textBox.Text.Trim();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void textBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter closes the form just as OK does; marking the key handled keeps it out of the
			// text box.
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
				Close();
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.textBox = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// textBox
			//
			this.textBox.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.textBox.Location = new System.Drawing.Point(4, 8);
			this.textBox.Size = new System.Drawing.Size(232, 26);
			this.textBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			//
			// buttonOK
			//
			this.buttonOK.Location = new System.Drawing.Point(80, 44);
			this.buttonOK.Size = new System.Drawing.Size(80, 22);
			this.buttonOK.Text = Translation.Translator.XL2("OK");
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			//
			// InitTextForm
			//
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 74);
			this.ControlBox = false;
			this.Controls.Add(this.textBox);
			this.Controls.Add(this.buttonOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
