/*
 * Shows a modal on-screen keypad for typing a value. The constructor lays out a 4x3 grid of
 * buttons from the matrix, sized from the client area. Digit buttons replace selected text or
 * append to it, Del trims the last character, and Ent or the Enter key closes the dialog. On load
 * the preset "?" is selected, so the first digit replaces it. Callers drive the form through
 * IInitBatchItemForm: setLabel and setText, then ShowDialog, then getText and isValid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace CowCardAxim
{
    public class InitNumberForm : System.Windows.Forms.Form, IInitBatchItemForm
    {
        private System.Windows.Forms.Panel panelKeypad;
        private System.Windows.Forms.TextBox textBoxKeypadID;
        /// <summary>
        /// Rows map top to bottom onto button rows. Int entries become digit buttons, "Del" and
        /// "Ent" get their own handlers, and any other value would go to AlphaButton_Click.
        /// </summary>
        static private object[,] matrix = {
                                           {7, 8, 9}, 
                                           {4, 5, 6}, 
                                           {1, 2, 3}, 
                                           {"Del", 0, "Ent"}};

        public InitNumberForm()
        {
            InitializeComponent();

            int cols = 3;
            int rows = 4;

            // ClientSize is an int divided by a float, so this is float division. With a 240x294
            // client area and 96x96 dimensions, widthRatio is 2.5 and heightRatio is about 3.06.
            float widthRatio = this.ClientSize.Width / this.CurrentAutoScaleDimensions.Width;
            float heightRatio = this.ClientSize.Height / this.CurrentAutoScaleDimensions.Height;

            // In that example these come to a 5 px side border, a 6 px top border and 122 px of
            // reserved height.
            int keypadBorder = (int)(widthRatio * 2);
            int keypadTopBorder = (int)(heightRatio * 2);
            int buttonSpacing = (int)(heightRatio * 40);

            // Example: xSpacing is (240-10)/3 = 76 and ySpacing is (294-12-122)/4 = 40, which
            // gives 71x34 buttons after subtracting the borders.
            int xSpacing = (this.ClientSize.Width - 2 * keypadBorder) / cols;
            int ySpacing = (this.ClientSize.Height - 2*keypadTopBorder - buttonSpacing) / rows;
            int xButton = xSpacing - keypadBorder;
            int yButton = ySpacing - keypadTopBorder;
            Font normalFont = new Font("Microsoft Sans Serif", 14, FontStyle.Bold);

            for (int i=0; i<matrix.GetLength(0); i++)
            {
                for (int j=0; j<matrix.GetLength(1); j++)
                {
                    Object buttonText = matrix[i, j];
                    Button button = new Button();
                    button.Font = normalFont; 
                    button.Size = new Size(xButton, yButton);                    
                    button.Text = buttonText.ToString();
                    // Column j sets x and row i sets y within panelKeypad. For example, "0" at row
                    // 3, column 1 lands at (81, 126).
                    button.Location = new Point(keypadBorder + xSpacing * j, keypadTopBorder + ySpacing * i);
                    panelKeypad.Controls.Add(button);
                    if (buttonText is int)
                    {
                        button.Click += new EventHandler(NumberButton_Click);
                    }
                    else if (buttonText.Equals("Del"))
                    {
                        button.Click += new EventHandler(DeleteButton_Click);
                    }
                    else if (buttonText.Equals("Ent"))
                    {
                        button.Click += new EventHandler(EnterButton_Click);
                    }
                    else
                    {
                        button.Click += new EventHandler(AlphaButton_Click);
                    }
                }
            }
        }

        private void AlphaButton_Click(Object sender, System.EventArgs e)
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

        private void NumberButton_Click(Object sender, System.EventArgs e)
        {
            // A non-empty selection, such as the "?" selected on load, is replaced by the digit.
            // Otherwise the digit is appended.
            if (textBoxKeypadID.SelectionLength > 0)
            {
                textBoxKeypadID.Text = ((Button)sender).Text;
            }
            else
            {
                textBoxKeypadID.Text += ((Button)sender).Text;
            }   
        }

        private void DeleteButton_Click(Object sender, System.EventArgs e)
        {
            int currentLength = textBoxKeypadID.Text.Length;
            // Skips empty text, where Substring(0, -1) would throw.
            if (textBoxKeypadID.Text.Length > 0)
            {
                textBoxKeypadID.Text = textBoxKeypadID.Text.Substring(0, currentLength - 1);
            }
        }

        private void EnterButton_Click(Object sender, System.EventArgs e)
        {
            Close();
        }

        public string getText()
        {
            string text = textBoxKeypadID.Text;
            // The untouched "?" placeholder counts as no entry and is returned as an empty string.
            if (text.Equals("?"))
            {
                text = "";
            }
            return text;
        }

        public void setText(string text)
        {
            textBoxKeypadID.Text = text;
        }

        public void setLabel(string text)
        {
            this.Text = text;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxKeypadID = new System.Windows.Forms.TextBox();
            this.panelKeypad = new System.Windows.Forms.Panel();
            this.SuspendLayout();

            //
            // textBoxKeypadID
            // 
            this.textBoxKeypadID.Location = new System.Drawing.Point(2, 10);
            this.textBoxKeypadID.Name = "textBoxKeypadID";
            this.textBoxKeypadID.Size = new System.Drawing.Size(236, 21);
            this.textBoxKeypadID.TabIndex = 1;
            this.textBoxKeypadID.Text = "?";
            this.textBoxKeypadID.KeyUp += new System.Windows.Forms.KeyEventHandler(this.handle_KeyUp);

            //
            // panelKeypad
            //
            this.panelKeypad.BackColor = System.Drawing.Color.SteelBlue;
            this.panelKeypad.Location = new System.Drawing.Point(1, 40);
            this.panelKeypad.Name = "panelKeypad";
            this.panelKeypad.Size = new System.Drawing.Size(238, 240);

            //
            // InitNumberForm 
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.panelKeypad);
            this.Controls.Add(this.textBoxKeypadID);
            this.Name = "InitNumberForm"; 
            this.Text = "Enter Text";
            this.Load += new System.EventHandler(this.InitNumberForm_Load);
            this.ResumeLayout(false);
        }
        #endregion

        private void buttonExit_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void InitNumberForm_Load(object sender, System.EventArgs e)
        {
            // Hides the window controls so the keypad's Ent button or the Enter key is how the
            // dialog gets closed.
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;

            // Focusing and selecting the preset text lets the first keypad digit or keystroke
            // overwrite it.
            textBoxKeypadID.Focus();
            textBoxKeypadID.SelectAll();
        }

        private void handle_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Marks the Enter key as handled before closing the dialog.
                e.Handled = true;
                this.Close();
            }
        }

        public bool isValid(int itemType, string text)
        {
            // Validation is left entirely to Overhead.isValidData for the given item type.
            return Overhead.isValidData(itemType, text);
        }

        /// <summary>
        /// The explicit interface member forwards to Form.ShowDialog. It blocks until one of the
        /// Close calls runs.
        /// </summary>
        DialogResult IInitBatchItemForm.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
