/*
 * A calving dialog records one or two calves. The user picks 1 calf, twins or unknown, then, for
 * each calf, sex, then dead or alive, and for a live calf sold or add; add shows that calf's ID
 * and EID buttons. Every choice calls enableStoreButton, which enables Store only when each shown
 * calf has a complete chain of choices. Store copies the shown panels into the public calf fields
 * and sets store, after which a caller can read packCalf or getCalfInfo. Cancel clears the fields
 * without setting store, and setOverhead should be called before the ID buttons are used.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Translation;

namespace CowCardAxim
{
	public class CalfForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button storeButton;
		private System.Windows.Forms.Panel panelCalf1;
		private System.Windows.Forms.RadioButton radioButton1F;
		private System.Windows.Forms.RadioButton radioButton1M;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton radioButton1Add;
		private System.Windows.Forms.RadioButton radioButton1Sold;
		private System.Windows.Forms.RadioButton radioButton1Alive;
		private System.Windows.Forms.RadioButton radioButton1Dead;
		private System.Windows.Forms.Panel panelPrimary;
		private System.Windows.Forms.RadioButton radioButtonUnknown;
		private System.Windows.Forms.RadioButton radioButtonSingle;
		private System.Windows.Forms.RadioButton radioButtonTwins;
		private System.Windows.Forms.Panel panel1Sex;
		private System.Windows.Forms.Panel panel1Alive;
		private System.Windows.Forms.Panel panel1Sold;
		private System.Windows.Forms.Panel panelCalf2;
		private System.Windows.Forms.Panel panel2Sold;
		private System.Windows.Forms.RadioButton radioButton2Sold;
		private System.Windows.Forms.RadioButton radioButton2Add;
		private System.Windows.Forms.Panel panel2Alive;
		private System.Windows.Forms.RadioButton radioButton2Dead;
		private System.Windows.Forms.RadioButton radioButton2Alive;
		private System.Windows.Forms.Panel panel2Sex;
		private System.Windows.Forms.RadioButton radioButton2M;
		private System.Windows.Forms.RadioButton radioButton2F;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Calf 1's numeric ID from the ID button; it is 0 when no ID was picked or the text does
		/// not parse.
		/// </summary>
		public	int calf1ID;
		public	int calf2ID;
		/// <summary>
		/// Calf 1's code from getResultCode; it stays 0 until Store reads the panel.
		/// </summary>
		public	int calf1Result;
		public	int calf2Result;
		/// <summary>
		/// Calf 1's EID text; it is empty when the button still shows its placeholder.
		/// </summary>
		public	string calf1EID;
		private System.Windows.Forms.Button buttonRFID;
		private System.Windows.Forms.Button buttonId;
		private System.Windows.Forms.Button button2ID;
		public	string calf2EID;
		private System.Windows.Forms.Button buttonEID1;
		private System.Windows.Forms.Button buttonEID2;
		private System.Windows.Forms.Label label3;
		private Overhead overhead;
		int	numberCalves;
		/// <summary>
		/// Set to true by Store and by the unknown choice; Cancel does not change it.
		/// </summary>
		public	bool store;


		public CalfForm()
		{
			InitializeComponent();
		}

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

		/// <summary>
		/// Clearing all six outputs makes packCalf return 0 and getCalfInfo return " INT=0 ".
		/// </summary>
		void zapCalfInfo(){
			calf1ID = 0;
			calf2ID = 0;
			calf1Result = 0;
			calf2Result = 0;
			calf1EID = "";
			calf2EID = "";
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cancelButton = new System.Windows.Forms.Button();
			this.storeButton = new System.Windows.Forms.Button();
			this.panelCalf1 = new System.Windows.Forms.Panel();
			this.buttonEID1 = new System.Windows.Forms.Button();
			this.buttonId = new System.Windows.Forms.Button();
			this.panel1Sold = new System.Windows.Forms.Panel();
			this.radioButton1Sold = new System.Windows.Forms.RadioButton();
			this.radioButton1Add = new System.Windows.Forms.RadioButton();
			this.panel1Alive = new System.Windows.Forms.Panel();
			this.radioButton1Dead = new System.Windows.Forms.RadioButton();
			this.radioButton1Alive = new System.Windows.Forms.RadioButton();
			this.panel1Sex = new System.Windows.Forms.Panel();
			this.radioButton1M = new System.Windows.Forms.RadioButton();
			this.radioButton1F = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.panelPrimary = new System.Windows.Forms.Panel();
			this.radioButtonUnknown = new System.Windows.Forms.RadioButton();
			this.radioButtonSingle = new System.Windows.Forms.RadioButton();
			this.radioButtonTwins = new System.Windows.Forms.RadioButton();
			this.panelCalf2 = new System.Windows.Forms.Panel();
			this.buttonEID2 = new System.Windows.Forms.Button();
			this.button2ID = new System.Windows.Forms.Button();
			this.panel2Sold = new System.Windows.Forms.Panel();
			this.radioButton2Sold = new System.Windows.Forms.RadioButton();
			this.radioButton2Add = new System.Windows.Forms.RadioButton();
			this.panel2Alive = new System.Windows.Forms.Panel();
			this.radioButton2Dead = new System.Windows.Forms.RadioButton();
			this.radioButton2Alive = new System.Windows.Forms.RadioButton();
			this.panel2Sex = new System.Windows.Forms.Panel();
			this.radioButton2M = new System.Windows.Forms.RadioButton();
			this.radioButton2F = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.buttonRFID = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.panelCalf1.SuspendLayout();
			this.panel1Sold.SuspendLayout();
			this.panel1Alive.SuspendLayout();
			this.panel1Sex.SuspendLayout();
			this.panelPrimary.SuspendLayout();
			this.panelCalf2.SuspendLayout();
			this.panel2Sold.SuspendLayout();
			this.panel2Alive.SuspendLayout();
			this.panel2Sex.SuspendLayout();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(2, 267);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(77, 24);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// storeButton
			// 
			this.storeButton.Enabled = false;
			this.storeButton.Location = new System.Drawing.Point(162, 267);
			this.storeButton.Name = "storeButton";
			this.storeButton.Size = new System.Drawing.Size(77, 24);
			this.storeButton.TabIndex = 6;
			this.storeButton.Text = "Store";
			this.storeButton.Click += new System.EventHandler(this.StoreButton_Click);
			// 
			// panelCalf1
			// 
			this.panelCalf1.BackColor = System.Drawing.Color.SteelBlue;
			this.panelCalf1.Controls.Add(this.buttonEID1);
			this.panelCalf1.Controls.Add(this.buttonId);
			this.panelCalf1.Controls.Add(this.panel1Sold);
			this.panelCalf1.Controls.Add(this.panel1Alive);
			this.panelCalf1.Controls.Add(this.panel1Sex);
			this.panelCalf1.Controls.Add(this.label1);
			this.panelCalf1.Location = new System.Drawing.Point(2, 55);
			this.panelCalf1.Name = "panelCalf1";
			this.panelCalf1.Size = new System.Drawing.Size(236, 92);
			this.panelCalf1.Visible = false;
			// 
			// buttonEID1
			// 
			this.buttonEID1.BackColor = System.Drawing.Color.White;
			this.buttonEID1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonEID1.Location = new System.Drawing.Point(95, 67);
			this.buttonEID1.Name = "buttonEID1";
			this.buttonEID1.Size = new System.Drawing.Size(140, 21);
			this.buttonEID1.TabIndex = 0;
			this.buttonEID1.Text = "SCAN EID";
			this.buttonEID1.Visible = false;
			this.buttonEID1.Click += new System.EventHandler(this.buttonEID1_Click);
			// 
			// buttonId
			// 
			this.buttonId.BackColor = System.Drawing.Color.White;
			this.buttonId.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonId.Location = new System.Drawing.Point(5, 67);
			this.buttonId.Name = "buttonId";
			this.buttonId.Size = new System.Drawing.Size(85, 21);
			this.buttonId.TabIndex = 1;
			this.buttonId.Text = "ID";
			this.buttonId.Visible = false;
			this.buttonId.Click += new System.EventHandler(this.buttonId_Click);
			// 
			// panel1Sold
			// 
			this.panel1Sold.Controls.Add(this.radioButton1Sold);
			this.panel1Sold.Controls.Add(this.radioButton1Add);
			this.panel1Sold.Location = new System.Drawing.Point(95, 45);
			this.panel1Sold.Name = "panel1Sold";
			this.panel1Sold.Size = new System.Drawing.Size(140, 20);
			this.panel1Sold.Visible = false;
			// 
			// radioButton1Sold
			// 
			this.radioButton1Sold.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.radioButton1Sold.Location = new System.Drawing.Point(1, 1);
			this.radioButton1Sold.Name = "radioButton1Sold";
			this.radioButton1Sold.Size = new System.Drawing.Size(69, 18);
			this.radioButton1Sold.TabIndex = 0;
			this.radioButton1Sold.Text = "sold";
			this.radioButton1Sold.Click += new System.EventHandler(this.radioButton1Sold_Click);
			// 
			// radioButton1Add
			// 
			this.radioButton1Add.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.radioButton1Add.Location = new System.Drawing.Point(70, 1);
			this.radioButton1Add.Name = "radioButton1Add";
			this.radioButton1Add.Size = new System.Drawing.Size(69, 18);
			this.radioButton1Add.TabIndex = 1;
			this.radioButton1Add.Text = "add";
			this.radioButton1Add.Click += new System.EventHandler(this.radioButton1Add_Click);
			// 
			// panel1Alive
			// 
			this.panel1Alive.Controls.Add(this.radioButton1Dead);
			this.panel1Alive.Controls.Add(this.radioButton1Alive);
			this.panel1Alive.Location = new System.Drawing.Point(95, 23);
			this.panel1Alive.Name = "panel1Alive";
			this.panel1Alive.Size = new System.Drawing.Size(140, 20);
			this.panel1Alive.Visible = false;
			// 
			// radioButton1Dead
			// 
			this.radioButton1Dead.ForeColor = System.Drawing.Color.Green;
			this.radioButton1Dead.Location = new System.Drawing.Point(1, 1);
			this.radioButton1Dead.Name = "radioButton1Dead";
			this.radioButton1Dead.Size = new System.Drawing.Size(69, 18);
			this.radioButton1Dead.TabIndex = 0;
			this.radioButton1Dead.Text = "dead";
			this.radioButton1Dead.Click += new System.EventHandler(this.radioButton1Dead_Click);
			// 
			// radioButton1Alive
			// 
			this.radioButton1Alive.ForeColor = System.Drawing.Color.Green;
			this.radioButton1Alive.Location = new System.Drawing.Point(70, 1);
			this.radioButton1Alive.Name = "radioButton1Alive";
			this.radioButton1Alive.Size = new System.Drawing.Size(69, 18);
			this.radioButton1Alive.TabIndex = 1;
			this.radioButton1Alive.Text = "alive";
			this.radioButton1Alive.Click += new System.EventHandler(this.radioButton1Alive_Click);
			// 
			// panel1Sex
			// 
			this.panel1Sex.Controls.Add(this.radioButton1M);
			this.panel1Sex.Controls.Add(this.radioButton1F);
			this.panel1Sex.Location = new System.Drawing.Point(95, 1);
			this.panel1Sex.Name = "panel1Sex";
			this.panel1Sex.Size = new System.Drawing.Size(140, 20);
			// 
			// radioButton1M
			// 
			this.radioButton1M.ForeColor = System.Drawing.Color.Navy;
			this.radioButton1M.Location = new System.Drawing.Point(1, 1);
			this.radioButton1M.Name = "radioButton1M";
			this.radioButton1M.Size = new System.Drawing.Size(69, 18);
			this.radioButton1M.TabIndex = 0;
			this.radioButton1M.Text = "M";
			this.radioButton1M.Click += new System.EventHandler(this.radioButton1M_Click);
			// 
			// radioButton1F
			// 
			this.radioButton1F.ForeColor = System.Drawing.Color.Navy;
			this.radioButton1F.Location = new System.Drawing.Point(70, 1);
			this.radioButton1F.Name = "radioButton1F";
			this.radioButton1F.Size = new System.Drawing.Size(69, 18);
			this.radioButton1F.TabIndex = 1;
			this.radioButton1F.Text = "F";
			this.radioButton1F.Click += new System.EventHandler(this.radioButton1F_Click);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.Color.Yellow;
			this.label1.Location = new System.Drawing.Point(0, 1);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(90, 20);
			this.label1.Text = "Calf #1";
			// 
			// panelPrimary
			// 
			this.panelPrimary.BackColor = System.Drawing.Color.SteelBlue;
			this.panelPrimary.Controls.Add(this.radioButtonUnknown);
			this.panelPrimary.Controls.Add(this.radioButtonSingle);
			this.panelPrimary.Controls.Add(this.radioButtonTwins);
			this.panelPrimary.Location = new System.Drawing.Point(0, 21);
			this.panelPrimary.Name = "panelPrimary";
			this.panelPrimary.Size = new System.Drawing.Size(240, 25);
			// 
			// radioButtonUnknown
			// 
			this.radioButtonUnknown.ForeColor = System.Drawing.Color.White;
			this.radioButtonUnknown.Location = new System.Drawing.Point(160, 3);
			this.radioButtonUnknown.Name = "radioButtonUnknown";
			this.radioButtonUnknown.Size = new System.Drawing.Size(78, 20);
			this.radioButtonUnknown.TabIndex = 0;
			this.radioButtonUnknown.Text = "unknown";
			this.radioButtonUnknown.Click += new System.EventHandler(this.radioButtonUnknown_Click);
			// 
			// radioButtonSingle
			// 
			this.radioButtonSingle.ForeColor = System.Drawing.Color.White;
			this.radioButtonSingle.Location = new System.Drawing.Point(2, 3);
			this.radioButtonSingle.Name = "radioButtonSingle";
			this.radioButtonSingle.Size = new System.Drawing.Size(78, 20);
			this.radioButtonSingle.TabIndex = 1;
			this.radioButtonSingle.Text = "1 calf";
			this.radioButtonSingle.Click += new System.EventHandler(this.radioButtonSingle_Click);
			// 
			// radioButtonTwins
			// 
			this.radioButtonTwins.ForeColor = System.Drawing.Color.White;
			this.radioButtonTwins.Location = new System.Drawing.Point(80, 3);
			this.radioButtonTwins.Name = "radioButtonTwins";
			this.radioButtonTwins.Size = new System.Drawing.Size(78, 20);
			this.radioButtonTwins.TabIndex = 2;
			this.radioButtonTwins.Text = "twins";
			this.radioButtonTwins.Click += new System.EventHandler(this.radioButtonTwins_Click);
			// 
			// panelCalf2
			// 
			this.panelCalf2.BackColor = System.Drawing.Color.SteelBlue;
			this.panelCalf2.Controls.Add(this.buttonEID2);
			this.panelCalf2.Controls.Add(this.button2ID);
			this.panelCalf2.Controls.Add(this.panel2Sold);
			this.panelCalf2.Controls.Add(this.panel2Alive);
			this.panelCalf2.Controls.Add(this.panel2Sex);
			this.panelCalf2.Controls.Add(this.label2);
			this.panelCalf2.Location = new System.Drawing.Point(2, 160);
			this.panelCalf2.Name = "panelCalf2";
			this.panelCalf2.Size = new System.Drawing.Size(236, 92);
			this.panelCalf2.Visible = false;
			// 
			// buttonEID2
			// 
			this.buttonEID2.BackColor = System.Drawing.Color.White;
			this.buttonEID2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonEID2.Location = new System.Drawing.Point(95, 67);
			this.buttonEID2.Name = "buttonEID2";
			this.buttonEID2.Size = new System.Drawing.Size(140, 21);
			this.buttonEID2.TabIndex = 0;
			this.buttonEID2.Text = "SCAN EID";
			this.buttonEID2.Visible = false;
			this.buttonEID2.Click += new System.EventHandler(this.buttonEID2_Click);
			// 
			// button2ID
			// 
			this.button2ID.BackColor = System.Drawing.Color.White;
			this.button2ID.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.button2ID.Location = new System.Drawing.Point(5, 67);
			this.button2ID.Name = "button2ID";
			this.button2ID.Size = new System.Drawing.Size(85, 21);
			this.button2ID.TabIndex = 1;
			this.button2ID.Text = "ID";
			this.button2ID.Visible = false;
			this.button2ID.Click += new System.EventHandler(this.button2ID_Click);
			// 
			// panel2Sold
			// 
			this.panel2Sold.Controls.Add(this.radioButton2Sold);
			this.panel2Sold.Controls.Add(this.radioButton2Add);
			this.panel2Sold.Location = new System.Drawing.Point(95, 45);
			this.panel2Sold.Name = "panel2Sold";
			this.panel2Sold.Size = new System.Drawing.Size(140, 20);
			this.panel2Sold.Visible = false;
			// 
			// radioButton2Sold
			// 
			this.radioButton2Sold.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.radioButton2Sold.Location = new System.Drawing.Point(1, 1);
			this.radioButton2Sold.Name = "radioButton2Sold";
			this.radioButton2Sold.Size = new System.Drawing.Size(69, 18);
			this.radioButton2Sold.TabIndex = 0;
			this.radioButton2Sold.Text = "sold";
			this.radioButton2Sold.Click += new System.EventHandler(this.radioButton2Sold_Click);
			// 
			// radioButton2Add
			// 
			this.radioButton2Add.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.radioButton2Add.Location = new System.Drawing.Point(70, 1);
			this.radioButton2Add.Name = "radioButton2Add";
			this.radioButton2Add.Size = new System.Drawing.Size(69, 18);
			this.radioButton2Add.TabIndex = 1;
			this.radioButton2Add.Text = "add";
			this.radioButton2Add.Click += new System.EventHandler(this.radioButton2Add_Click);
			// 
			// panel2Alive
			// 
			this.panel2Alive.Controls.Add(this.radioButton2Dead);
			this.panel2Alive.Controls.Add(this.radioButton2Alive);
			this.panel2Alive.Location = new System.Drawing.Point(95, 23);
			this.panel2Alive.Name = "panel2Alive";
			this.panel2Alive.Size = new System.Drawing.Size(140, 20);
			this.panel2Alive.Visible = false;
			// 
			// radioButton2Dead
			// 
			this.radioButton2Dead.ForeColor = System.Drawing.Color.Green;
			this.radioButton2Dead.Location = new System.Drawing.Point(1, 1);
			this.radioButton2Dead.Name = "radioButton2Dead";
			this.radioButton2Dead.Size = new System.Drawing.Size(69, 18);
			this.radioButton2Dead.TabIndex = 0;
			this.radioButton2Dead.Text = "dead";
			this.radioButton2Dead.Click += new System.EventHandler(this.radioButton2Dead_Click);
			// 
			// radioButton2Alive
			// 
			this.radioButton2Alive.ForeColor = System.Drawing.Color.Green;
			this.radioButton2Alive.Location = new System.Drawing.Point(70, 1);
			this.radioButton2Alive.Name = "radioButton2Alive";
			this.radioButton2Alive.Size = new System.Drawing.Size(69, 18);
			this.radioButton2Alive.TabIndex = 1;
			this.radioButton2Alive.Text = "alive";
			this.radioButton2Alive.Click += new System.EventHandler(this.radioButton2Alive_Click);
			// 
			// panel2Sex
			// 
			this.panel2Sex.Controls.Add(this.radioButton2M);
			this.panel2Sex.Controls.Add(this.radioButton2F);
			this.panel2Sex.Location = new System.Drawing.Point(95, 1);
			this.panel2Sex.Name = "panel2Sex";
			this.panel2Sex.Size = new System.Drawing.Size(140, 20);
			// 
			// radioButton2M
			// 
			this.radioButton2M.ForeColor = System.Drawing.Color.Navy;
			this.radioButton2M.Location = new System.Drawing.Point(1, 1);
			this.radioButton2M.Name = "radioButton2M";
			this.radioButton2M.Size = new System.Drawing.Size(69, 18);
			this.radioButton2M.TabIndex = 0;
			this.radioButton2M.Text = "M";
			this.radioButton2M.Click += new System.EventHandler(this.radioButton2M_Click);
			// 
			// radioButton2F
			// 
			this.radioButton2F.ForeColor = System.Drawing.Color.Navy;
			this.radioButton2F.Location = new System.Drawing.Point(70, 1);
			this.radioButton2F.Name = "radioButton2F";
			this.radioButton2F.Size = new System.Drawing.Size(69, 18);
			this.radioButton2F.TabIndex = 1;
			this.radioButton2F.Text = "F";
			this.radioButton2F.Click += new System.EventHandler(this.radioButton2F_Click);
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.Color.Yellow;
			this.label2.Location = new System.Drawing.Point(0, 1);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(90, 20);
			this.label2.Text = "Calf #2";
			// 
			// buttonRFID
			// 
			this.buttonRFID.Location = new System.Drawing.Point(80, 267);
			this.buttonRFID.Name = "buttonRFID";
			this.buttonRFID.Size = new System.Drawing.Size(81, 24);
			this.buttonRFID.TabIndex = 1;
			this.buttonRFID.Text = "RFID";
			this.buttonRFID.Click += new System.EventHandler(this.buttonRFID_Click);
			// 
			// label3
			// 
			this.label3.ForeColor = System.Drawing.Color.White;
			this.label3.Location = new System.Drawing.Point(0, 1);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(240, 18);
			this.label3.Text = "Select Number of Calves";
			this.label3.TextAlign = ContentAlignment.TopCenter;
			// 
			// CalfForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.label3);
			this.Controls.Add(this.buttonRFID);
			this.Controls.Add(this.panelCalf2);
			this.Controls.Add(this.panelPrimary);
			this.Controls.Add(this.panelCalf1);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.storeButton);
			this.MinimizeBox = false;
			this.Name = "CalfForm";
			this.Text = "Calf Form";
			this.panelCalf1.ResumeLayout(false);
			this.panel1Sold.ResumeLayout(false);
			this.panel1Alive.ResumeLayout(false);
			this.panel1Sex.ResumeLayout(false);
			this.panelPrimary.ResumeLayout(false);
			this.panelCalf2.ResumeLayout(false);
			this.panel2Sold.ResumeLayout(false);
			this.panel2Alive.ResumeLayout(false);
			this.panel2Sex.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// When calf 2's EID button is hidden, the scan overwrites calf 1's button text whatever it
		/// holds. Otherwise the scan fills calf 1's button if it is shown and still reads "SCAN
		/// EID", or else calf 2's button if it still reads "SCAN EID". When both buttons already
		/// hold values, the scan is dropped.
		/// </summary>
		public void processScan(string eid){
			if(!buttonEID2.Visible){
				buttonEID1.Text = eid;
			}else{
				if(buttonEID1.Visible && buttonEID1.Text.Equals("SCAN EID")){
					buttonEID1.Text = eid;
				}else if(buttonEID2.Text.Equals("SCAN EID")){
					buttonEID2.Text = eid;
				}
			}
		}

		/// <summary>
		/// Choices already made in calf 2's panel stay checked. Hiding the panel is enough, because
		/// Store and the twins rule in enableStoreButton ignore it.
		/// </summary>
		private void radioButtonSingle_Click(object sender, System.EventArgs e) {
            panelCalf1.Visible = true;
            panelCalf2.Visible = false;
			numberCalves = 1;
            enableStoreButton();
		}

		private void radioButtonTwins_Click(object sender, System.EventArgs e) {
            panelCalf1.Visible = true;
            panelCalf2.Visible = true;
			numberCalves = 2;
            enableStoreButton();
		}

		/// <summary>
		/// With the outputs cleared and store set, the caller sees a stored result that packs to 0
		/// with no IDs.
		/// </summary>
		private void radioButtonUnknown_Click(object sender, System.EventArgs e) {
			// close without making any changes. 
			zapCalfInfo();
			store = true;
			this.Close();
		}

		/// <summary>
		/// Only visible panels are read, so a hidden calf 2 panel leaves its fields as they were.
		/// The placeholder texts "ID" and "SCAN EID" become 0 and an empty string.
		/// </summary>
		private void StoreButton_Click(object sender, System.EventArgs e) {
            if (panelCalf1.Visible) {
                calf1ID = getInt((buttonId.Text).Equals("ID")?"":buttonId.Text);
                calf1EID = (buttonEID1.Text).Equals("SCAN EID")?"":buttonEID1.Text;
                calf1Result = getResultCode(radioButton1F.Checked, radioButton1Alive.Checked, radioButton1Add.Checked);
            }

            if (panelCalf2.Visible) {
                calf2ID = getInt((button2ID.Text).Equals("ID")?"":button2ID.Text);
                calf2EID = (buttonEID2.Text).Equals("SCAN EID")?"":buttonEID2.Text;
                calf2Result = getResultCode(radioButton2F.Checked, radioButton2Alive.Checked, radioButton2Add.Checked);
            }
			store = true;
			this.Close();
		}

		/// <summary>
		/// Any parse failure, such as an empty string, letters or an overflow, yields 0, which
		/// getCalfInfo then leaves out.
		/// </summary>
		public int getInt(string aString){
			int calfID = 0;
			try{
				calfID = int.Parse(aString);
			}catch(Exception){
			}
			return calfID;
		}

		/// <summary>
		/// The two tests on female and alive cover every case, so the result is always 1, 3, 4, 5,
		/// 6 or 7, which fits the 3 bits packCalf gives it. The add flag counts only for a live
		/// calf: a dead female is 4 and a dead male is 7, whatever add says.
		/// </summary>
		public int getResultCode(bool female, bool alive, bool add){
			if(female && alive && add)								return 1;
			if(female && alive && !add)								return 3;
			if(female && !alive)									return 4;
			if(!female && alive && add)								return 6;
			if(!female && alive && !add)							return 5;
			if(!female && !alive)									return 7;
			return 0;
		}
	
		private void CancelButton_Click(object sender, System.EventArgs e) {
			zapCalfInfo();
			this.Close();
		}

		/// <summary>
		/// Codes 1 and 6 are the only codes getResultCode returns for a live calf marked add.
		/// </summary>
		public bool isAdd(int calfresult){
			return (calfresult == 1 || calfresult == 6);
		}

		/// <summary>
		/// addedCount counts the calves marked add, from 0 to 2.
		/// </summary>
		public int packCalf(){

			int addedCount = 0;
			if(isAdd(calf1Result))										addedCount++;
            if (isAdd(calf2Result))										addedCount++;

            // Packs into one byte: addedCount (0 to 2) in bits 0-1, calf 1 code in bits 2-4 and calf 2
            // code in bits 5-7. Example: codes 1 and 6 with two added calves give 4 | 192 | 2 =
            // 198, which is returned as -58.
            int packed = (calf1Result << 2) |
					   (calf2Result << 5) |
					   (addedCount);

			// even though this is a unsigned byte value in the calfcode class, csharp wants to do a signed 
			// byte so if we are > 127 subtract 256 from the byte.
			if(packed > 127)												packed -= 256;
			return packed;
		}


		/// <summary>
		/// This is false when no calf count is chosen. With 1 calf it also needs isCalf1Complete,
		/// and twins pass on the first check alone.
		/// </summary>
		public bool isStoreValid(){
			if(!radioButtonSingle.Checked && !radioButtonTwins.Checked) return false;
			if(radioButtonSingle.Checked && !isCalf1Complete())			return false;
			return true;

		}

		public bool isCalf1Complete(){
			return false;
		}

		/// <summary>
		/// With codes 1 and 6, calf1ID 12 and calf2ID 0, packCalf gives -58, so the result is "
		/// INT=-58 CALF1=12 ".
		/// </summary>
		public string getCalfInfo(){
			StringBuilder returnString = new StringBuilder();
			returnString.Append(" INT=" + packCalf());
			if(calf1ID != 0)											returnString.Append(" CALF1=" + calf1ID);
			if(calf2ID != 0)											returnString.Append(" CALF2=" + calf2ID);
			returnString.Append(" ");
			return returnString.ToString();
		}
	
		// -------------------- methods for handling clicks ----------------------------
		// -------------------- calf1 ----------------------------
		private void radioButton1Alive_Click(object sender, System.EventArgs e) {
            // A live calf shows the sold/add row, and it counts as complete only once one of those
            // is checked.
            panel1Sold.Visible = true;
            enableStoreButton();
		}

		private void radioButton1M_Click(object sender, System.EventArgs e) {
            // Choosing either sex shows the dead/alive row, and F and M behave the same here.
            panel1Alive.Visible = true;
            enableStoreButton();
		}

		private void radioButton1F_Click(object sender, System.EventArgs e) {
            panel1Alive.Visible = true;
            enableStoreButton();
		}

		/// <summary>
		/// Add shows the ID and EID buttons, but Store still works while they show their
		/// placeholders.
		/// </summary>
		private void radioButton1Add_Click(object sender, System.EventArgs e) {
            buttonEID1.Visible = true;
            buttonId.Visible = true;
            enableStoreButton();
		}

		/// <summary>
		/// Sold hides the buttons and restores the placeholders, so Store records ID 0 and an empty
		/// EID.
		/// </summary>
		private void radioButton1Sold_Click(object sender, System.EventArgs e) {
            buttonEID1.Visible = false;
            buttonEID1.Text = "SCAN EID";
            buttonId.Visible = false;
            buttonId.Text = "ID";
            enableStoreButton();
		}

		/// <summary>
		/// Unchecking add and sold means a later switch to alive leaves the calf incomplete until
		/// sold or add is chosen again. Otherwise an old choice, hidden with its row, would enable
		/// Store at once.
		/// </summary>
		private void radioButton1Dead_Click(object sender, System.EventArgs e) {
            panel1Sold.Visible = false;
            buttonEID1.Visible = false;
            buttonEID1.Text = "SCAN EID";
            buttonId.Visible = false;
            buttonId.Text = "ID";
            radioButton1Add.Checked = false;
            radioButton1Sold.Checked = false;
            enableStoreButton();
		}
		// -------------------- calf2 ----------------------------
		private void radioButton2M_Click(object sender, System.EventArgs e) {
            // Same steps as calf 1, for the second panel.
            panel2Alive.Visible = true;
            enableStoreButton();
		}

		private void radioButton2F_Click(object sender, System.EventArgs e) {
            panel2Alive.Visible = true;
            enableStoreButton();
		}

		/// <summary>
		/// Same clearing as radioButton1Dead_Click, for calf 2.
		/// </summary>
		private void radioButton2Dead_Click(object sender, System.EventArgs e) {
            panel2Sold.Visible = false;
            buttonEID2.Visible = false;
            buttonEID2.Text = "SCAN EID";
            button2ID.Visible = false;
            button2ID.Text = "ID";
            radioButton2Add.Checked = false;
            radioButton2Sold.Checked = false;
            enableStoreButton();
		}

		private void radioButton2Alive_Click(object sender, System.EventArgs e) {
            panel2Sold.Visible = true;
            enableStoreButton();
		}

		private void radioButton2Sold_Click(object sender, System.EventArgs e) {
            buttonEID2.Visible = false;
            buttonEID2.Text = "SCAN EID";
            button2ID.Visible = false;
            button2ID.Text = "ID";
            enableStoreButton();
		}

		private void radioButton2Add_Click(object sender, System.EventArgs e) {
            buttonEID2.Visible = true;
            button2ID.Visible = true;
            enableStoreButton();
		}

		/// <summary>
		/// This asks the main form's cow card to turn on the reader. Any exception is shown as a
		/// warning box and goes no further.
		/// </summary>
		private void buttonRFID_Click(object sender, System.EventArgs e) {
			try {
				MainForm.instance.getCowCard().enableRFID();
			}catch (Exception exc) {
				MsgBox.Show(exc.Message,"Warning");
			}
		}

		/// <summary>
		/// The value is kept only to pass to each InitCalfIDForm that the ID buttons open.
		/// </summary>
		public void setOverhead(Overhead overhead) {
			this.overhead = overhead;	
		}

		/// <summary>
		/// The modal dialog's getId text replaces the button text, and Store later turns it into
		/// calf1ID through getInt.
		/// </summary>
		private void buttonId_Click(object sender, System.EventArgs e) {
			InitCalfIDForm cframe = new InitCalfIDForm();
			cframe.setOverhead(overhead);
			cframe.ShowDialog();
			buttonId.Text = cframe.getId();
			cframe.Dispose();
			enableStoreButton();
		}

		private void button2ID_Click(object sender, System.EventArgs e) {
			InitCalfIDForm cframe = new InitCalfIDForm();
			cframe.setOverhead(overhead);
			cframe.ShowDialog();
			button2ID.Text = cframe.getId();
			cframe.Dispose();
			enableStoreButton();
		}

		/// <summary>
		/// This lets the user type an EID by hand instead of scanning one. The typed text replaces
		/// the button text.
		/// </summary>
		private void buttonEID1_Click(object sender, System.EventArgs e) {
			InitNumberForm nframe = new InitNumberForm();
			nframe.ShowDialog();
			buttonEID1.Text = nframe.getText();
			nframe.Dispose();
			enableStoreButton();
		}

		private void buttonEID2_Click(object sender, System.EventArgs e) {
			InitNumberForm nframe = new InitNumberForm();
			nframe.ShowDialog();
			buttonEID2.Text = nframe.getText();
			nframe.Dispose();
			enableStoreButton();
		}

		/// <summary>
		/// A calf is complete when a sex is chosen and it is dead, or when it is alive and sold or
		/// add is checked. Twins need both calves complete, while a single calf or no count needs
		/// only calf 1. Example: twins with calf 1 F dead and calf 2 M alive, without sold or add,
		/// leaves Store disabled.
		/// </summary>
		private void enableStoreButton(){
			bool calf1Complete = false;
			bool calf2Complete = false;
			if(radioButton1F.Checked || radioButton1M.Checked){
				if(radioButton1Dead.Checked)						calf1Complete = true;
				else if(radioButton1Alive.Checked){
					if(radioButton1Sold.Checked)					calf1Complete = true;
					else if(radioButton1Add.Checked)				calf1Complete = true;
				}
			}
			if(radioButton2F.Checked || radioButton2M.Checked){
				if(radioButton2Dead.Checked)						calf2Complete = true;
				else if(radioButton2Alive.Checked){
					if(radioButton2Sold.Checked)					calf2Complete = true;
					else if(radioButton2Add.Checked)				calf2Complete = true;
				}
			}
			if(radioButtonTwins.Checked)							storeButton.Enabled = calf1Complete && calf2Complete;
			else													storeButton.Enabled = calf1Complete;
		}		
	}

}
