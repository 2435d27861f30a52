/*
 * Collects a short cow id for an unknown EID. setEid shows the tag, and the keypad buttons built
 * by InitIdForm.addKeys append a digit or delete the last one. Enter, from the keypad or the
 * keyboard, closes the form, after which the caller reads getShortId, which returns the text as
 * typed and may be empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketTester
{
	/// <summary>
	/// Asks for the cow id of an EID that is not in the herd, on a keypad.
	/// </summary>
	public class InitEidForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelEid;
		private System.Windows.Forms.Panel panelKeypad;
		private System.Windows.Forms.TextBox textBoxKeypadID;

		public InitEidForm()
		{
			InitializeComponent();
			InitIdForm.addKeys(panelKeypad, NumberButton_Click, DeleteButton_Click, EnterButton_Click);
		}

		public void setEid(long eid)
		{
			labelEid.Text = Translator.XL2("New EID") + ": " + eid + "\r\n" + Translator.XL2("Enter the cow's id");
		}

		public string getShortId()
		{
			return textBoxKeypadID.Text;
		}

		private void NumberButton_Click(Object sender, System.EventArgs e)
		{
			textBoxKeypadID.Text += ((Button)sender).Text;
		}

		private void DeleteButton_Click(Object sender, System.EventArgs e)
		{
			// Ignored on an empty box, since Substring would otherwise get length -1.
			if (textBoxKeypadID.Text.Length > 0)
				textBoxKeypadID.Text = textBoxKeypadID.Text.Substring(0, textBoxKeypadID.Text.Length - 1);
		}

		private void EnterButton_Click(Object sender, System.EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelEid = new System.Windows.Forms.Label();
			this.textBoxKeypadID = new System.Windows.Forms.TextBox();
			this.panelKeypad = new System.Windows.Forms.Panel();
			//
			// labelEid
			//
			this.labelEid.ForeColor = System.Drawing.Color.White;
			this.labelEid.Location = new System.Drawing.Point(2, 2);
			this.labelEid.Size = new System.Drawing.Size(236, 32);
			//
			// textBoxKeypadID
			//
			this.textBoxKeypadID.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.textBoxKeypadID.Location = new System.Drawing.Point(2, 36);
			this.textBoxKeypadID.Size = new System.Drawing.Size(236, 26);
			this.textBoxKeypadID.KeyUp += new System.Windows.Forms.KeyEventHandler(this.handle_KeyUp);
			//
			// panelKeypad
			//
			this.panelKeypad.BackColor = System.Drawing.Color.SteelBlue;
			this.panelKeypad.Location = new System.Drawing.Point(1, 68);
			this.panelKeypad.Size = new System.Drawing.Size(238, 222);
			//
			// InitEidForm
			//
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Controls.Add(this.labelEid);
			this.Controls.Add(this.panelKeypad);
			this.Controls.Add(this.textBoxKeypadID);
			this.Text = "Unknown EID";
			this.Load += new System.EventHandler(this.InitEidForm_Load);
		}
		#endregion

		private void InitEidForm_Load(object sender, System.EventArgs e)
		{
			// Focus lets hardware keys type into the box at once.
			textBoxKeypadID.Focus();
		}

		private void handle_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				// Marked handled so the Enter key goes no further once it closes the form.
				e.Handled = true;
				this.Close();
			}
		}
	}
}
