/*
 * Shows a single column of lettered code buttons and returns the tapped code the same way the
 * numbered code form does. A shared click handler keeps the trimmed label text before the first
 * hyphen in selectedCode, sets it empty for Not Sick, and then closes the form.
 */
namespace PocketTester
{
    using System;
    using System.Windows.Forms;
using System.Drawing;

    public class SickCodesForm_MN : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button buttonMastitis;
        private System.Windows.Forms.Button buttonTempOffFarm;
        private System.Windows.Forms.Button buttonDryDonor;
        private System.Windows.Forms.Button buttonInjection;
        private System.Windows.Forms.Button buttonCowInHeat;
        private System.Windows.Forms.Button buttonMeterMalfunction;
        private System.Windows.Forms.Button buttonSick;
        private System.Windows.Forms.Button buttonLostSample;
        private System.Windows.Forms.Button buttonNurseCowOrMissed;
        private System.Windows.Forms.Button buttonNotSick;
        /// <summary>
        /// Empty until a lettered button is tapped, so closing without a tap reads the same as Not
        /// Sick.
        /// </summary>
        public string selectedCode = "";
        public SickCodesForm_MN()
        {
            // This call must precede the subscriptions, since it is what creates the ten buttons
            // they attach to.
            InitializeComponent();
            
            buttonInjection.Click += new System.EventHandler(buttonclick);
            buttonCowInHeat.Click += new System.EventHandler(buttonclick);
            buttonMeterMalfunction.Click += new System.EventHandler(buttonclick);
            buttonSick.Click += new System.EventHandler(buttonclick);
            buttonDryDonor.Click += new System.EventHandler(buttonclick);
            buttonTempOffFarm.Click += new System.EventHandler(buttonclick);
            buttonLostSample.Click += new System.EventHandler(buttonclick);
            buttonNurseCowOrMissed.Click += new System.EventHandler(buttonclick);
            buttonMastitis.Click += new System.EventHandler(buttonclick);
            buttonNotSick.Click += new System.EventHandler(buttonclick);

        }

        public void buttonclick(Object o, System.EventArgs e)
        {
            // The Not Sick label has no hyphen, so it must be caught here before the Substring
            // parsing, which would throw on an IndexOf result of -1.
            if (o.Equals(buttonNotSick))
            {
                selectedCode = "";
            }
            else
            {
                selectedCode = ((Button)o).Text;
                // For "H - Cow in Heat", IndexOf gives 2, Substring(0, 2) is "H ", and Trim leaves
                // the single letter "H".
                selectedCode = selectedCode.Substring(0, selectedCode.IndexOf("-")).Trim();
            }
            Close();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonMastitis = new System.Windows.Forms.Button();
            this.buttonTempOffFarm = new System.Windows.Forms.Button();
            this.buttonDryDonor = new System.Windows.Forms.Button();
            this.buttonInjection = new System.Windows.Forms.Button();
            this.buttonCowInHeat = new System.Windows.Forms.Button();
            this.buttonMeterMalfunction = new System.Windows.Forms.Button();
            this.buttonSick = new System.Windows.Forms.Button();
            this.buttonLostSample = new System.Windows.Forms.Button();
            this.buttonNurseCowOrMissed = new System.Windows.Forms.Button();
            this.buttonNotSick = new System.Windows.Forms.Button();
            // 
            // buttonMastitis
            // 
            this.buttonMastitis.Location = new System.Drawing.Point(4, 3);
            this.buttonMastitis.Size = new System.Drawing.Size(232, 24);
            this.buttonMastitis.Text = "A - Mastitis";
            // 
            // buttonTempOffFarm
            // 
            this.buttonTempOffFarm.Location = new System.Drawing.Point(4, 57);
            this.buttonTempOffFarm.Size = new System.Drawing.Size(232, 24);
            this.buttonTempOffFarm.Text = "F - Temp Off Farm";
            // 
            // buttonDryDonor
            // 
            this.buttonDryDonor.Location = new System.Drawing.Point(4, 30);
            this.buttonDryDonor.Size = new System.Drawing.Size(232, 24);
            this.buttonDryDonor.Text = "D - Dry Donor";
            // 
            // buttonInjection
            // 
            this.buttonInjection.Location = new System.Drawing.Point(4, 219);
            this.buttonInjection.Size = new System.Drawing.Size(232, 24);
            this.buttonInjection.Text = "X - Injection";
            // 
            // buttonCowInHeat
            // 
            this.buttonCowInHeat.Location = new System.Drawing.Point(4, 84);
            this.buttonCowInHeat.Size = new System.Drawing.Size(232, 24);
            this.buttonCowInHeat.Text = "H - Cow in Heat";
            // 
            // buttonMeterMalfunction
            // 
            this.buttonMeterMalfunction.Location = new System.Drawing.Point(4, 138);
            this.buttonMeterMalfunction.Size = new System.Drawing.Size(232, 24);
            this.buttonMeterMalfunction.Text = "M - Meter Malfunction";
            // 
            // buttonSick
            // 
            this.buttonSick.Location = new System.Drawing.Point(4, 192);
            this.buttonSick.Size = new System.Drawing.Size(232, 24);
            this.buttonSick.Text = "S - Sick";
            // 
            // buttonLostSample
            // 
            this.buttonLostSample.Location = new System.Drawing.Point(4, 111);
            this.buttonLostSample.Size = new System.Drawing.Size(232, 24);
            this.buttonLostSample.Text = "L - Lost Sample";
            // 
            // buttonNurseCowOrMissed
            // 
            this.buttonNurseCowOrMissed.Location = new System.Drawing.Point(4, 165);
            this.buttonNurseCowOrMissed.Size = new System.Drawing.Size(232, 24);
            this.buttonNurseCowOrMissed.Text = "N - NurseCow or Missed";
            // 
            // buttonNotSick
            // 
            this.buttonNotSick.Location = new System.Drawing.Point(4, 267);
            this.buttonNotSick.Size = new System.Drawing.Size(232, 24);
            this.buttonNotSick.Text = "Not Sick";
            // 
            // SickCodesForm_MN
            // 
            this.BackColor = Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular); // the device's Tahoma: Mono's default font does not fit the 20-pixel buttons
            this.Controls.Add(this.buttonNotSick);
            this.Controls.Add(this.buttonNurseCowOrMissed);
            this.Controls.Add(this.buttonLostSample);
            this.Controls.Add(this.buttonSick);
            this.Controls.Add(this.buttonMeterMalfunction);
            this.Controls.Add(this.buttonCowInHeat);
            this.Controls.Add(this.buttonInjection);
            this.Controls.Add(this.buttonDryDonor);
            this.Controls.Add(this.buttonTempOffFarm);
            this.Controls.Add(this.buttonMastitis);
            this.Text = "MNDHI CAR Codes";

        }
        #endregion
        }

}
