/*
 * Shows a list of breeding codes as a grid of buttons and returns the one the user taps. The
 * caller passes the list to the constructor, and LoadForm builds one button for each entry after
 * the first: one column for up to 15 entries, two side-by-side columns beyond that. A code button
 * stores the text before its first space in selectedCode and closes the form. Cancel, or a caption
 * that cannot be parsed, closes it with canceled set, so the caller should check canceled before
 * reading getBreedingCode.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace CowCardAxim
{
    public class BreedingCodesForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel panelKeypad;
        /// <summary>
        /// Entry 0 never gets a button; entries 1 to Count-1 each show their ToString as a button
        /// caption.
        /// </summary>
        private System.Collections.ArrayList codesList;
        private System.Windows.Forms.Button buttonCancel;
        private string selectedCode;
        /// <summary>
        /// Reset to false on Load and set true by Cancel or by a caption with no space.
        /// </summary>
        public bool canceled;

        public BreedingCodesForm(System.Collections.ArrayList codes)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Only the reference is kept and the buttons are built from it in LoadForm, so changes
            // made to the list before the form loads still show.
            codesList = codes;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }


        #region Windows Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelKeypad = new System.Windows.Forms.Panel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // panelKeypad
            // 
            this.panelKeypad.BackColor = System.Drawing.Color.SteelBlue;
            this.panelKeypad.Location = new System.Drawing.Point(0, 0);
            this.panelKeypad.Name = "panelKeypad";
            this.panelKeypad.Size = new System.Drawing.Size(240, 273);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.buttonCancel.Location = new System.Drawing.Point(60, 275);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(120, 18);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // BreedingCodesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.panelKeypad);
            this.MinimizeBox = false;
            this.Name = "BreedingCodesForm";
            this.Text = "Breeding Code";
            this.Load += new System.EventHandler(this.LoadForm);
            this.ResumeLayout(false);

        }
        #endregion

        private void LoadForm(object sender, System.EventArgs e)
        {
            int FormColumns = 1, FormRows = 15; // rows = max buttons per column - if list.count > FormRows
            //then form still only has FormRows buttons but probably results in some clipping
            int displaySizeWidth = base.ClientSize.Width, displaySizeHeight = base.ClientSize.Height;
            // The int width is divided by a float, so the ratio keeps its fraction. Example with a
            // 240x294 client area and 96x96 auto-scale dimensions: xScale 2.5 and yScale 3.0625
            // give leftMargin 5 and topMargin 6, rowHeight (294-12-0)/15 = 18, buttonWidth 230-5 =
            // 225 and buttonHeight 16.
            float xScale = displaySizeWidth / CurrentAutoScaleDimensions.Width;
            float yScale = displaySizeHeight / CurrentAutoScaleDimensions.Height;
            int leftMargin = (int)(2 * xScale);
            int topMargin = (int)(2 * yScale);
            int gutterMargin = (int)(0 * yScale); //between form bottom and last button
            int columnWidth = ((displaySizeWidth - (2 * leftMargin)) / FormColumns);
            int rowHeight = (displaySizeHeight - (2 * topMargin) - gutterMargin) / FormRows;
            int buttonWidth = columnWidth - leftMargin;
            // A 2-pixel gap, not topMargin: Mono draws no caption that is taller than its button.
            int buttonHeight = rowHeight - 2;
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            canceled = false;
            if (codesList.Count <= FormRows)
            {
                // Create Keypad
                System.Drawing.Font fontButtons = new Font("Microsoft Sans Serif", 8, FontStyle.Bold);
                // Starts at 1, so entry 0 is skipped; entry i goes in row i-1.
                for (int i = 1; i < codesList.Count; i++)
                {
                    System.Windows.Forms.Button b = new System.Windows.Forms.Button();
                    b.Font = fontButtons;
                    b.Size = new Size(buttonWidth, buttonHeight);
                    b.Text = codesList[i].ToString();
                    b.Location = new Point(leftMargin, topMargin + (rowHeight * (i - 1)));
                    b.Click += new System.EventHandler(this.Button_Click);
                    panelKeypad.Controls.Add(b);
                }
            }
            else // More than 15 codes to display so make form columns twice as wide and have buttons side-by-side
            {
                // Set after the widths above were computed, so buttonWidth still spans the full
                // column and is halved per button below. With the example numbers each button is
                // 225/2-5 = 107 wide and the right one starts at x = 10+112 = 122.
                FormColumns = 2;
                System.Drawing.Font fontButtons = new Font("Microsoft Sans Serif", 8, FontStyle.Bold);
                // Entries 2i+1 go on the left and 2i+2 on the right. With 20 entries, numCodes is
                // 10 and the 19 shown entries are odd in number, so the last row holds only entry
                // 19; with 21 entries the last row holds entries 19 and 20. The row count grows
                // with the list and is not capped at FormRows.
                int numCodes = codesList.Count / FormColumns;
                bool isOdd = (codesList.Count - 1) % 2 == 1;
                int last = numCodes - 1;
                for (int i = 0; i < numCodes; i++)
                {
                    System.Windows.Forms.Button b = new System.Windows.Forms.Button();
                    b.Font = fontButtons;
                    b.Size = new Size((buttonWidth / FormColumns) - leftMargin, buttonHeight);
                    b.Text = codesList[2 * i + 1].ToString();
                    b.Location = new Point(leftMargin, topMargin + (rowHeight * i));
                    panelKeypad.Controls.Add(b);
                    b.Click += new System.EventHandler(this.Button_Click);
                    if ((i != last) || (isOdd == false))
                    {
                        System.Windows.Forms.Button c = new System.Windows.Forms.Button();
                        c.Font = fontButtons;
                        c.Size = new Size((buttonWidth / FormColumns) - leftMargin, buttonHeight);
                        c.Text = codesList[2 * i + 2].ToString();
                        c.Location = new Point((2 * leftMargin) + (buttonWidth / FormColumns), topMargin + (rowHeight * i));
                        panelKeypad.Controls.Add(c);
                        c.Click += new System.EventHandler(this.Button_Click);
                    }
                }
            }
            // Captions are translated after the buttons exist, using the designer text as the
            // lookup key.
            this.Text = Translation.Translator.XL2("Breeding Code");
            buttonCancel.Text = Translation.Translator.XL2("Cancel");            
        }

        /// <summary>
        /// Null if the form closed without a parsed code, since selectedCode is assigned only when
        /// a caption parses.
        /// </summary>
        public string getBreedingCode()
        {
            return selectedCode;
        }

        private void Button_Click(object sender,System.EventArgs e)
        {
            try
            {
                // The code is the button text up to its first space. Text with no space makes
                // Substring throw; the warning is shown and the form closes as canceled.
                selectedCode = ((Button)sender).Text.Substring(0, ((Button)sender).Text.IndexOf(" "));
            }
            catch (Exception x)
            {
                Translation.MsgBox.Show(x.Message, Translation.Translator.XL2("Warning"));
                canceled = true;
            }
            this.Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            canceled = true;
            this.Close();
        }
    }
}
