/*
 * A modal numeric keypad. The constructor builds the designer controls, then addKeys lays a button
 * for each matrix entry onto the panel and wires the buttons to this form's digit, delete and
 * enter handlers. Each time the form becomes visible, the "?" placeholder is selected, so the
 * first digit replaces it. Ent, or the Enter key, checks the value against the minimum from
 * setMinimumValue before closing. Callers then read getText and cancelled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketTester
{
	/// <summary>
	/// Keypad prompt for a number (milking, starting sample, pen). Ent or the Enter key closes
	/// it; Cancel closes it with cancelled set. A value below the minimum is refused.
	/// </summary>
	public class InitIdForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelKeypad;
		private System.Windows.Forms.TextBox textBoxKeypadID;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Row-major key layout read by addKeys: int entries become digit keys, "Del" becomes the
		/// delete key, and any other string becomes the enter key.
		/// </summary>
		static private object[,] matrix = {
										   {7, 8, 9},
										   {4, 5, 6},
										   {1, 2, 3},
										   {"Del", 0, "Ent"}};

		public bool cancelled = false;
		/// <summary>
		/// int.MinValue means no minimum, since no parsed int can be below it.
		/// </summary>
		private int minimumValue = int.MinValue;

		/// <summary>
		/// Every caller passes false.
		/// </summary>
		public InitIdForm(bool unused)
		{
			InitializeComponent();
			addKeys(panelKeypad, NumberButton_Click, DeleteButton_Click, EnterButton_Click);
		}

		/// <summary>
		/// Lays the keypad's keys over the panel: the digits call number, Del delete, Ent enter.
		/// </summary>
		internal static void addKeys(Panel panelKeypad, EventHandler number, EventHandler delete, EventHandler enter)
		{
			int cols = matrix.GetLength(1);
			int rows = matrix.GetLength(0);
			int border = 2;
			// Each cell's pitch is the panel size less both borders, divided by the count. For
			// example, 238 wide gives (238-4)/3 = 78, so buttons are 76 wide at x = 2, 80 and 158.
			int xSpacing = (panelKeypad.Width - 2 * border) / cols;
			int ySpacing = (panelKeypad.Height - 2 * border) / rows;
			Font normalFont = new Font("Microsoft Sans Serif", 18, FontStyle.Bold);

			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					Object buttonText = matrix[i, j];
					Button button = new Button();
					button.Font = normalFont;
					button.Size = new Size(xSpacing - border, ySpacing - border);
					button.Text = buttonText.ToString();
					button.Location = new Point(border + xSpacing * j, border + ySpacing * i);
					panelKeypad.Controls.Add(button);
					if (buttonText is int)
						button.Click += number;
					else if (buttonText.Equals("Del"))
						button.Click += delete;
					else
						button.Click += enter;
				}
			}
		}

		private void NumberButton_Click(Object sender, System.EventArgs e)
		{
			// With a selection, the digit replaces the whole text rather than inserting at the
			// caret.
			if (textBoxKeypadID.SelectionLength > 0)
				textBoxKeypadID.Text = ((Button)sender).Text;
			else
				textBoxKeypadID.Text += ((Button)sender).Text;
		}

		private void DeleteButton_Click(Object sender, System.EventArgs e)
		{
			if (textBoxKeypadID.Text.Length > 0)
				textBoxKeypadID.Text = textBoxKeypadID.Text.Substring(0, textBoxKeypadID.Text.Length - 1);
		}

		private void EnterButton_Click(Object sender, System.EventArgs e)
		{
			int value;
			// Empty, non-numeric or overflowing text fails TryParse and closes without the minimum
			// check. This includes the "?" placeholder, which getText turns into "".
			if (int.TryParse(getText(), out value) && value < minimumValue)
			{
				MessageBox.Show(Translator.XL2("The value must be at least") + " " + minimumValue + ".", this.Text);
				// Selecting the text lets the next digit replace the refused value instead of
				// appending to it.
				textBoxKeypadID.SelectAll();
				return;
			}
			cancelled = false;
			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			cancelled = true;
			Close();
		}

		public string getText()
		{
			string text = textBoxKeypadID.Text;
			// An entry the user never touched reads as empty.
			if (text.Equals("?"))
				text = "";
			return text;
		}

		public void setText(string text)
		{
			textBoxKeypadID.Text = text;
		}

		public void setMinimumValue(int minimum)
		{
			minimumValue = minimum;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.textBoxKeypadID = new System.Windows.Forms.TextBox();
			this.panelKeypad = new System.Windows.Forms.Panel();
			this.buttonCancel = new System.Windows.Forms.Button();
			//
			// textBoxKeypadID
			//
			this.textBoxKeypadID.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.textBoxKeypadID.Location = new System.Drawing.Point(2, 6);
			this.textBoxKeypadID.Size = new System.Drawing.Size(236, 26);
			this.textBoxKeypadID.Text = "?";
			this.textBoxKeypadID.KeyUp += new System.Windows.Forms.KeyEventHandler(this.handle_KeyUp);
			//
			// panelKeypad
			//
			this.panelKeypad.BackColor = System.Drawing.Color.SteelBlue;
			this.panelKeypad.Location = new System.Drawing.Point(1, 40);
			this.panelKeypad.Size = new System.Drawing.Size(238, 220);
			//
			// buttonCancel
			//
			this.buttonCancel.Location = new System.Drawing.Point(158, 266);
			this.buttonCancel.Size = new System.Drawing.Size(80, 22);
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			//
			// InitIdForm
			//
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Controls.Add(this.panelKeypad);
			this.Controls.Add(this.textBoxKeypadID);
			this.Controls.Add(this.buttonCancel);
			this.Text = "Enter Number";
			this.VisibleChanged += new System.EventHandler(this.InitIdForm_VisibleChanged);
		}
		#endregion

		private void InitIdForm_VisibleChanged(object sender, System.EventArgs e)
		{
			if (!Visible) return;
			textBoxKeypadID.Focus();
			textBoxKeypadID.SelectAll();
		}

		private void handle_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				// EnterButton_Click ignores its arguments, so passing the key event through is
				// harmless.
				e.Handled = true;
				EnterButton_Click(sender, e);
			}
		}
	}
}
