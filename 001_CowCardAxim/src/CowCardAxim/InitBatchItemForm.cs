/*
 * A touch keypad dialog for entering one value or a semicolon-separated picklist into a single
 * text box. The constructor lays out the static matrix as a 4x3 grid of buttons in the keypad
 * panel, sized from the client area and the current DPI. Each button is wired to a handler chosen
 * by its cell value. Digit, delimiter and letter presses replace the whole text when any of it is
 * selected and append otherwise; Del trims the last character, and Ent or the Enter key closes the
 * form. getText turns the untouched "?" placeholder into an empty string, and isValid accepts a
 * valid picklist or a single valid value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace CowCardAxim
{
    public class InitBatchItemForm : Form, IInitBatchItemForm
    {
        private Panel panelKeypad;
        private TextBox textBoxKeypadID;
        private Label label1;
        private Button buttonDelimiter;

        /// <summary>
        /// Rows run top to bottom with 7-8-9 first, like a calculator pad. Int cells become digit
        /// buttons, "Del" and "Ent" get their own handlers, and any other string would go to
        /// AlphaButton_Click.
        /// </summary>
        static object[,] matrix = {{ 7, 8, 9}, { 4, 5, 6 }, { 1, 2, 3 }, { "Del", 0, "Ent" } };

        Herd herd;

        public InitBatchItemForm(
            Herd herd)
        {
            InitializeComponent();

            this.herd = herd;

            int cols = 3;
            int rows = 4;

            // Worked example with a 240x294 client area at 96 dpi: scaleWidth 2.5 and scaleHeight
            // 3.0625 give startX 5, startY 6 and buffer 159, so each cell is 76x30 and each button
            // is 71x24.
            float scaleWidth = this.ClientSize.Width / CurrentAutoScaleDimensions.Width;
            float scaleHeight = this.ClientSize.Height / CurrentAutoScaleDimensions.Height;

            int startX = (int)(scaleWidth * 2);
            int startY = (int)(scaleHeight * 2);


            // This height is taken from the grid before it is divided into rows, so a larger
            // buffer makes the buttons shorter.
            int buffer = (int)(scaleHeight * 52);

            int width = (this.ClientSize.Width - 2 * startX) / cols;
            int height = (this.ClientSize.Height - 2 * startY - buffer) / rows;

            // Shrinking each button by startX and startY below its cell size leaves a gap between
            // neighbouring buttons.
            int w = width - startX;
            int h = height - startY;

            Font f = new Font("Microsoft Sans Serif", 12, FontStyle.Bold);

            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int col = 0; col < matrix.GetLength(1); col++)
                {
                    object value = matrix[row, col];

                    Button button = new Button();
                    button.Font = f;
                    button.Size = new System.Drawing.Size(w, h);
                    button.Text = value.ToString();

                    button.Location = new Point(startX + (width * col), startY + (height * row));
                    this.panelKeypad.Controls.Add(button);

                    // The matrix holds boxed ints and strings, so a type test picks out digits,
                    // and string cells are matched with Equals.
                    if (value is Int32)
                    {
                        button.Click += new EventHandler(this.NumberButton_Click);
                    }
                    else
                        if (value.Equals("Del"))
                        {
                            button.Click += new EventHandler(this.DeleteButton_Click);
                        }
                        else
                            if (value.Equals("Ent"))
                            {
                                button.Click += new EventHandler(this.EnterButton_Click);
                            }
                            else
                            {
                                button.Click += new EventHandler(this.AlphaButton_Click);
                            }
                }
            }
        }

        void AlphaButton_Click(object sender, EventArgs e)
        {
            // On load the whole "?" is selected, so the first press replaces it. The press
            // replaces the entire text, not just the selected part.
            if (textBoxKeypadID.SelectionLength > 0)
            {
                textBoxKeypadID.Text = ((Button)sender).Text;
            }
            else
            {
                textBoxKeypadID.Text += ((Button)sender).Text;
            }
        }

        void NumberButton_Click(object sender, EventArgs e)
        {
            if (textBoxKeypadID.SelectionLength > 0)
            {
                textBoxKeypadID.Text = ((Button)sender).Text;
            }
            else
            {
                textBoxKeypadID.Text += ((Button)sender).Text;
            }
        }

        void DeleteButton_Click(object sender, EventArgs e)
        {
            int length = textBoxKeypadID.Text.Length;

            // This guard makes Del do nothing on empty text, where Substring(0, -1) would throw.
            if (textBoxKeypadID.Text.Length > 0)
            {
                textBoxKeypadID.Text = textBoxKeypadID.Text.Substring(0, length - 1);
            }
        }
        void EnterButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        public string getText()
        {
            String text = textBoxKeypadID.Text;

            // "?" is the text box's initial text, so a value the user never edited is returned as
            // empty.
            if (text.Equals("?"))
            {
                text = "";
            }

            return text;
        }
        private void setText(string text)
        {
            textBoxKeypadID.Text = text;
        }
        private void setLabel(string text)
        {
            this.Text = text;
        }
        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBoxKeypadID = new System.Windows.Forms.TextBox();
            this.panelKeypad = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonDelimiter = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxKeypadID
            // 
            this.textBoxKeypadID.Location = new System.Drawing.Point(2, 10);
            this.textBoxKeypadID.Name = "textBoxKeypadID";
            this.textBoxKeypadID.Size = new System.Drawing.Size(236, 21);
            this.textBoxKeypadID.TabIndex = 3;
            this.textBoxKeypadID.Text = "?";
            this.textBoxKeypadID.KeyUp += new System.Windows.Forms.KeyEventHandler(this.handle_KeyUp);
            // 
            // panelKeypad
            // 
            this.panelKeypad.BackColor = System.Drawing.Color.SteelBlue;
            this.panelKeypad.Location = new System.Drawing.Point(1, 70);
            this.panelKeypad.Name = "panelKeypad";
            this.panelKeypad.Size = new System.Drawing.Size(238, 240);
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(2, 40);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(170, 30);
            this.label1.Text = "Use ; as delimiter for picklists, for example 2;3;8 ";
            // 
            // buttonDelimiter
            // 
            this.buttonDelimiter.Location = new System.Drawing.Point(187, 41);
            this.buttonDelimiter.Name = "buttonDelimiter";
            this.buttonDelimiter.Size = new System.Drawing.Size(50, 26);
            this.buttonDelimiter.TabIndex = 0;
            this.buttonDelimiter.Text = ";";
            this.buttonDelimiter.Click += new System.EventHandler(this.buttonDelimiter_Click);
            // 
            // InitBatchItemForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.buttonDelimiter);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panelKeypad);
            this.Controls.Add(this.textBoxKeypadID);
            this.Name = "InitBatchItemForm";
            this.Text = "Enter Value 0-255";
            this.Load += new System.EventHandler(this.InitBatchItemForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.InitBatchItemForm_KeyDown);
            this.ResumeLayout(false);

        }
        #endregion


        private void buttonExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitBatchItemForm_Load(object sender, EventArgs e)
        {
            // With the control box removed, Ent and the Enter key are the ways to close the
            // dialog.
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            // Focusing and selecting all here makes the first keypad press overwrite the
            // placeholder.
            this.textBoxKeypadID.Focus();
            this.textBoxKeypadID.SelectAll();
        }

        private void InitBatchItemForm_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    break;

                case Keys.Left:
                    break;

            }
        }
        private void handle_KeyUp(object sender, KeyEventArgs e)
        {
            // If the enter key is pressed...
            if (e.KeyCode == Keys.Enter)
            {
                // The key is marked handled before the form closes.
                e.Handled = true;

                this.Close();
            }
        }
        private void buttonDelimiter_Click(object sender, EventArgs e)
        {
            if (textBoxKeypadID.SelectionLength > 0)
            {
                textBoxKeypadID.Text = ((Button)sender).Text;
            }
            else
            {
                textBoxKeypadID.Text += ((Button)sender).Text;
            }
        }

        static char[] delimiters = { ';' };

        /// <summary>
        /// At least one ';' is required, and every piece must pass Overhead.isValidData. "2;3;8"
        /// checks "2", "3" and "8", while "2;" also checks an empty piece.
        /// </summary>
        bool isValidPickList(int itemType, string text)
        {
            // A picklist should contain a delimiter
            if (text.IndexOf(';') < 0)
            {
                return false;
            }
            
            string[] values = text.Split(delimiters);

            for (int i = 0; i < values.Length; i++)
            {
                string value = values[i];

                if (Overhead.isValidData(itemType, value) == false)
                {
                    return false;
                }
            }

            return true;
        }

        public bool isValid(int itemType, String text)
        {
            // The picklist test runs first. Text without ';' fails it and is then checked as a
            // single value.
            return isValidPickList(itemType, text) ||
                    Overhead.isValidData(itemType, text);

        }

        private int itemType;
        private int len;

        /// <summary>
        /// Stores the item type and length on the form.
        /// </summary>
        public void setItem(int itemType, int len)
        {
            this.itemType = itemType;
            this.len = len;
        }
        /// <summary>
        /// This explicit interface implementation lets callers holding only IInitBatchItemForm show
        /// the form modally through Form.ShowDialog.
        /// </summary>
        DialogResult IInitBatchItemForm.ShowDialog()
        {
            return this.ShowDialog();
        }
    }

}
