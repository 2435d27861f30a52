/*
 * Shows a two-column grid of numbered code buttons and returns the code the user taps. Every
 * button shares one click handler, which takes the label text before its first hyphen, trims it,
 * stores it in the public selectedCode field and closes the form. The Not Sick button stores an
 * empty string instead. A caller reads selectedCode after the form closes, so on a freshly built
 * form an empty result means either Not Sick or a close without any tap.
 */
namespace PocketTester
{
    using System;
    using System.Windows.Forms;
using System.Drawing;

    public class SickCodesForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button button60Sick;
        private System.Windows.Forms.Button button07Missed;
        private System.Windows.Forms.Button button05Heat;
        private System.Windows.Forms.Button button01Mastitis;
        private System.Windows.Forms.Button button02UdderInjury;
        private System.Windows.Forms.Button button03MilkFever;
        private System.Windows.Forms.Button button04Ketosis;
        private System.Windows.Forms.Button button06HeldUp;
        private System.Windows.Forms.Button button08Abort;
        private System.Windows.Forms.Button button09Spilled;
        private System.Windows.Forms.Button button11Wire;
        private System.Windows.Forms.Button button13OffFeed;
        private System.Windows.Forms.Button button12NurseCow;
        private System.Windows.Forms.Button button14Lame;
        private System.Windows.Forms.Button button15FootRot;
        private System.Windows.Forms.Button button16Pnu;
        private System.Windows.Forms.Button button17DisplacedAbdomin;
        private System.Windows.Forms.Button button18MeterMalfunction;
        private System.Windows.Forms.Button button19Injection;
        private System.Windows.Forms.Button button20DryDonor;
        private System.Windows.Forms.Button button10AtFair;
        private System.Windows.Forms.Button buttonNotSick;
        /// <summary>
        /// Result read by the caller after the form closes; it stays empty until a code button is
        /// tapped.
        /// </summary>
        public string selectedCode = "";
        public SickCodesForm()
        {
            // The button fields are null until InitializeComponent creates them, so the handler
            // subscriptions below must come after it or they would throw NullReferenceException.
            InitializeComponent();

            // All 22 buttons route to buttonclick. A new code button must be subscribed here and
            // given a label in the form "code - name", because the handler parses the text before
            // the hyphen.
            button01Mastitis.Click += new System.EventHandler(this.buttonclick);
            button02UdderInjury.Click += new System.EventHandler(this.buttonclick);
            button03MilkFever.Click += new System.EventHandler(this.buttonclick);
            button04Ketosis.Click += new System.EventHandler(this.buttonclick);
            button05Heat.Click += new System.EventHandler(this.buttonclick);
            button06HeldUp.Click += new System.EventHandler(this.buttonclick);
            button07Missed.Click += new System.EventHandler(this.buttonclick);
            button08Abort.Click += new System.EventHandler(this.buttonclick);
            button09Spilled.Click += new System.EventHandler(this.buttonclick);
            button10AtFair.Click += new System.EventHandler(this.buttonclick);
            button11Wire.Click += new System.EventHandler(this.buttonclick);
            button12NurseCow.Click += new System.EventHandler(this.buttonclick);
            button13OffFeed.Click += new System.EventHandler(this.buttonclick);
            button14Lame.Click += new System.EventHandler(this.buttonclick);
            button15FootRot.Click += new System.EventHandler(this.buttonclick);
            button16Pnu.Click += new System.EventHandler(this.buttonclick);
            button17DisplacedAbdomin.Click += new System.EventHandler(this.buttonclick);
            button18MeterMalfunction.Click += new System.EventHandler(this.buttonclick);
            button19Injection.Click += new System.EventHandler(this.buttonclick);
            button20DryDonor.Click += new System.EventHandler(this.buttonclick);
            button60Sick.Click += new System.EventHandler(this.buttonclick);
            buttonNotSick.Click += new System.EventHandler(this.buttonclick);

        }

        public void buttonclick(Object o, System.EventArgs e)
        {
            // Not Sick is tested first because its label has no hyphen: IndexOf would return -1
            // and Substring(0, -1) would throw ArgumentOutOfRangeException.
            if (o.Equals(buttonNotSick))
            {
                selectedCode = "";
            }
            else
            {
                selectedCode = ((Button)o).Text;
                // For "60 - Sick", IndexOf gives 3, Substring(0, 3) is "60 ", and Trim leaves
                // "60". "7 - Missed" yields "7", so codes come back without the leading zero used
                // in the field names.
                selectedCode = selectedCode.Substring(0, selectedCode.IndexOf("-")).Trim();
            }
            // Closing right after any tap means only one code is picked each time the form is
            // shown.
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
            this.button60Sick = new System.Windows.Forms.Button();
            this.button07Missed = new System.Windows.Forms.Button();
            this.button05Heat = new System.Windows.Forms.Button();
            this.button01Mastitis = new System.Windows.Forms.Button();
            this.button02UdderInjury = new System.Windows.Forms.Button();
            this.button03MilkFever = new System.Windows.Forms.Button();
            this.button04Ketosis = new System.Windows.Forms.Button();
            this.button06HeldUp = new System.Windows.Forms.Button();
            this.button08Abort = new System.Windows.Forms.Button();
            this.button09Spilled = new System.Windows.Forms.Button();
            this.button10AtFair = new System.Windows.Forms.Button();
            this.button11Wire = new System.Windows.Forms.Button();
            this.button13OffFeed = new System.Windows.Forms.Button();
            this.button12NurseCow = new System.Windows.Forms.Button();
            this.button14Lame = new System.Windows.Forms.Button();
            this.button15FootRot = new System.Windows.Forms.Button();
            this.button16Pnu = new System.Windows.Forms.Button();
            this.button17DisplacedAbdomin = new System.Windows.Forms.Button();
            this.button18MeterMalfunction = new System.Windows.Forms.Button();
            this.button19Injection = new System.Windows.Forms.Button();
            this.button20DryDonor = new System.Windows.Forms.Button();
            this.buttonNotSick = new System.Windows.Forms.Button();
            // 
            // button60Sick
            // 
            this.button60Sick.Location = new System.Drawing.Point(3, 7);
            this.button60Sick.Size = new System.Drawing.Size(116, 20);
            this.button60Sick.Text = "60 - Sick";
            // 
            // button07Missed
            // 
            this.button07Missed.Location = new System.Drawing.Point(121, 7);
            this.button07Missed.Size = new System.Drawing.Size(116, 20);
            this.button07Missed.Text = "7 - Missed";
            // 
            // button05Heat
            // 
            this.button05Heat.Location = new System.Drawing.Point(3, 29);
            this.button05Heat.Size = new System.Drawing.Size(116, 20);
            this.button05Heat.Text = "5 - Heat";
            // 
            // button01Mastitis
            // 
            this.button01Mastitis.Location = new System.Drawing.Point(121, 29);
            this.button01Mastitis.Size = new System.Drawing.Size(116, 20);
            this.button01Mastitis.Text = "1 - Mastitis";
            // 
            // button02UdderInjury
            // 
            this.button02UdderInjury.Location = new System.Drawing.Point(3, 63);
            this.button02UdderInjury.Size = new System.Drawing.Size(116, 20);
            this.button02UdderInjury.Text = "2 - Udder Injury";
            // 
            // button03MilkFever
            // 
            this.button03MilkFever.Location = new System.Drawing.Point(3, 85);
            this.button03MilkFever.Size = new System.Drawing.Size(116, 20);
            this.button03MilkFever.Text = "3 - Milk Fever";
            // 
            // button04Ketosis
            // 
            this.button04Ketosis.Location = new System.Drawing.Point(3, 107);
            this.button04Ketosis.Size = new System.Drawing.Size(116, 20);
            this.button04Ketosis.Text = "4 - Ketosis";
            // 
            // button06HeldUp
            // 
            this.button06HeldUp.Location = new System.Drawing.Point(3, 129);
            this.button06HeldUp.Size = new System.Drawing.Size(116, 20);
            this.button06HeldUp.Text = "6 - Held Up";
            // 
            // button08Abort
            // 
            this.button08Abort.Location = new System.Drawing.Point(3, 151);
            this.button08Abort.Size = new System.Drawing.Size(116, 20);
            this.button08Abort.Text = "8 - Abort";
            // 
            // button09Spilled
            // 
            this.button09Spilled.Location = new System.Drawing.Point(3, 173);
            this.button09Spilled.Size = new System.Drawing.Size(116, 20);
            this.button09Spilled.Text = "9 - Spilled";
            // 
            // button10AtFair
            // 
            this.button10AtFair.Location = new System.Drawing.Point(3, 195);
            this.button10AtFair.Size = new System.Drawing.Size(116, 20);
            this.button10AtFair.Text = "10 - At Fair";
            // 
            // button11Wire
            // 
            this.button11Wire.Location = new System.Drawing.Point(3, 217);
            this.button11Wire.Size = new System.Drawing.Size(116, 20);
            this.button11Wire.Text = "11 - Wire";
            // 
            // button13OffFeed
            // 
            this.button13OffFeed.Location = new System.Drawing.Point(121, 63);
            this.button13OffFeed.Size = new System.Drawing.Size(116, 20);
            this.button13OffFeed.Text = "13 - Off Feed";
            // 
            // button12NurseCow
            // 
            this.button12NurseCow.Location = new System.Drawing.Point(3, 239);
            this.button12NurseCow.Size = new System.Drawing.Size(116, 20);
            this.button12NurseCow.Text = "12 - Nurse Cow";
            // 
            // button14Lame
            // 
            this.button14Lame.Location = new System.Drawing.Point(121, 85);
            this.button14Lame.Size = new System.Drawing.Size(116, 20);
            this.button14Lame.Text = "14 - Lame";
            // 
            // button15FootRot
            // 
            this.button15FootRot.Location = new System.Drawing.Point(121, 107);
            this.button15FootRot.Size = new System.Drawing.Size(116, 20);
            this.button15FootRot.Text = "15 - Foot Rot";
            // 
            // button16Pnu
            // 
            this.button16Pnu.Location = new System.Drawing.Point(121, 129);
            this.button16Pnu.Size = new System.Drawing.Size(116, 20);
            this.button16Pnu.Text = "16 - Pneumonia";
            // 
            // button17DisplacedAbdomin
            // 
            this.button17DisplacedAbdomin.Location = new System.Drawing.Point(121, 151);
            this.button17DisplacedAbdomin.Size = new System.Drawing.Size(116, 20);
            this.button17DisplacedAbdomin.Text = "17 - Disp. Abdomin";
            // 
            // button18MeterMalfunction
            // 
            this.button18MeterMalfunction.Location = new System.Drawing.Point(121, 173);
            this.button18MeterMalfunction.Size = new System.Drawing.Size(116, 20);
            this.button18MeterMalfunction.Text = "18 - Malfunction";
            // 
            // button19Injection
            // 
            this.button19Injection.Location = new System.Drawing.Point(121, 195);
            this.button19Injection.Size = new System.Drawing.Size(116, 20);
            this.button19Injection.Text = "19 - Injection";
            // 
            // button20DryDonor
            // 
            this.button20DryDonor.Location = new System.Drawing.Point(121, 217);
            this.button20DryDonor.Size = new System.Drawing.Size(116, 20);
            this.button20DryDonor.Text = "20 - Dry Donor";
            // 
            // buttonNotSick
            // 
            this.buttonNotSick.Location = new System.Drawing.Point(60, 272);
            this.buttonNotSick.Size = new System.Drawing.Size(120, 20);
            this.buttonNotSick.Text = "Not Sick";
            // 
            // SickCodesForm
            // 
            this.BackColor = Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular); // the device's Tahoma: Mono's default font does not fit the 20-pixel buttons
            this.Controls.Add(this.buttonNotSick);
            this.Controls.Add(this.button20DryDonor);
            this.Controls.Add(this.button19Injection);
            this.Controls.Add(this.button18MeterMalfunction);
            this.Controls.Add(this.button17DisplacedAbdomin);
            this.Controls.Add(this.button16Pnu);
            this.Controls.Add(this.button15FootRot);
            this.Controls.Add(this.button14Lame);
            this.Controls.Add(this.button12NurseCow);
            this.Controls.Add(this.button13OffFeed);
            this.Controls.Add(this.button11Wire);
            this.Controls.Add(this.button10AtFair);
            this.Controls.Add(this.button09Spilled);
            this.Controls.Add(this.button08Abort);
            this.Controls.Add(this.button06HeldUp);
            this.Controls.Add(this.button04Ketosis);
            this.Controls.Add(this.button03MilkFever);
            this.Controls.Add(this.button02UdderInjury);
            this.Controls.Add(this.button01Mastitis);
            this.Controls.Add(this.button05Heat);
            this.Controls.Add(this.button07Missed);
            this.Controls.Add(this.button60Sick);
            this.Text = "ATA CAR Codes";

        }
        #endregion
        }

}
