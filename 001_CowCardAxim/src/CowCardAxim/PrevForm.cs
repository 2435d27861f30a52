/*
 * Shows a dialog where a breeding date is set for one cow, either by picking a past breeding event
 * or by entering a day count (DCC) directly. SetCowRecord must run before the form loads, because
 * PrevForm_Load reads the cow's events to fill the list. Selecting an event, typing digits or
 * using the number dialog all write the day count into buttonNewDCC. Each of these paths then
 * calls validateDCC, which turns that count into the remark date string and enables OK and Store.
 * After the dialog closes, the caller reads remark, accepted, store and tech.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Franson.BlueTools;
using Nwc.XmlRpc;

namespace CowCardAxim
{
	/// <summary>
	/// Summary description for PrevForm.
	/// </summary>
	public class PrevForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox listBox1;
		/// <summary>
		/// Holds the date string that validateDCC last computed; a later invalid entry disables OK
		/// but leaves the previous value here.
		/// </summary>
		public string remark = null;
		/// <summary>
		/// Set true only by buttonOK_Click, which Store also reaches through buttonStore_Click.
		/// </summary>
		public bool accepted = false;
		public bool store = false;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelOldDCC;
		private System.Windows.Forms.Label labelNewDCC;
		private System.Windows.Forms.TextBox textBoxOldDCC;
		CowRecord cowRecord;
		private System.Windows.Forms.Button buttonStore;
		private System.Windows.Forms.Button buttonNewDCC;
		private System.Windows.Forms.Label labelCowId;
		private System.Windows.Forms.Label techLabel;
		private System.Windows.Forms.ComboBox techComboBox;
        public string tech;
		/// <summary>
		/// Cleared by the first typed digit so that it replaces the preset "0". It is never set
		/// again, so digits typed after a list selection append to the day count shown.
		/// </summary>
		private bool firstKey = true;

		public PrevForm(bool hideOK)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Hiding OK still leaves Store able to close the form with accepted set.
			buttonOK.Visible = !hideOK;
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
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelOldDCC = new System.Windows.Forms.Label();
            this.labelNewDCC = new System.Windows.Forms.Label();
            this.textBoxOldDCC = new System.Windows.Forms.TextBox();
            this.buttonStore = new System.Windows.Forms.Button();
            this.buttonNewDCC = new System.Windows.Forms.Button();
            this.labelCowId = new System.Windows.Forms.Label();
            this.techLabel = new System.Windows.Forms.Label();
            this.techComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(8, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(229, 30);
            this.label1.Text = "Select a breeding date below, or enter a DCC";
            // 
            // buttonOK
            // 
            this.buttonOK.Enabled = false;
            this.buttonOK.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.buttonOK.Location = new System.Drawing.Point(82, 271);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(76, 20);
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // listBox1
            // 
            this.listBox1.DisplayMember = "DateDaysAgo";
            this.listBox1.Location = new System.Drawing.Point(30, 145);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(180, 72);
            this.listBox1.TabIndex = 7;
            this.listBox1.ValueMember = "DisplayDate";
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            this.listBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.listBox1_KeyPress);
            // 
            // label2
            // 
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(30, 125);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(180, 16);
            this.label2.Text = "Date         Days Ago";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.buttonCancel.Location = new System.Drawing.Point(3, 271);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(77, 20);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.cancelbutton_Click);
            // 
            // labelOldDCC
            // 
            this.labelOldDCC.ForeColor = System.Drawing.Color.White;
            this.labelOldDCC.Location = new System.Drawing.Point(30, 59);
            this.labelOldDCC.Name = "labelOldDCC";
            this.labelOldDCC.Size = new System.Drawing.Size(100, 20);
            this.labelOldDCC.Text = "Current DCC";
            // 
            // labelNewDCC
            // 
            this.labelNewDCC.ForeColor = System.Drawing.Color.White;
            this.labelNewDCC.Location = new System.Drawing.Point(145, 59);
            this.labelNewDCC.Name = "labelNewDCC";
            this.labelNewDCC.Size = new System.Drawing.Size(80, 20);
            this.labelNewDCC.Text = "New DCC";
            // 
            // textBoxOldDCC
            // 
            this.textBoxOldDCC.Enabled = false;
            this.textBoxOldDCC.Location = new System.Drawing.Point(30, 79);
            this.textBoxOldDCC.Name = "textBoxOldDCC";
            this.textBoxOldDCC.Size = new System.Drawing.Size(64, 21);
            this.textBoxOldDCC.TabIndex = 2;
            this.textBoxOldDCC.Text = "0";
            // 
            // buttonStore
            // 
            this.buttonStore.Enabled = false;
            this.buttonStore.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.buttonStore.Location = new System.Drawing.Point(160, 271);
            this.buttonStore.Name = "buttonStore";
            this.buttonStore.Size = new System.Drawing.Size(77, 20);
            this.buttonStore.TabIndex = 1;
            this.buttonStore.Text = "Store";
            this.buttonStore.Click += new System.EventHandler(this.buttonStore_Click);
            // 
            // buttonNewDCC
            // 
            this.buttonNewDCC.BackColor = System.Drawing.Color.White;
            this.buttonNewDCC.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.buttonNewDCC.Location = new System.Drawing.Point(146, 79);
            this.buttonNewDCC.Name = "buttonNewDCC";
            this.buttonNewDCC.Size = new System.Drawing.Size(64, 21);
            this.buttonNewDCC.TabIndex = 0;
            this.buttonNewDCC.Text = "0";
            this.buttonNewDCC.Click += new System.EventHandler(this.buttonNewDCC_Click);
            // 
            // labelCowId
            // 
            this.labelCowId.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.labelCowId.ForeColor = System.Drawing.Color.Yellow;
            this.labelCowId.Location = new System.Drawing.Point(70, 30);
            this.labelCowId.Name = "labelCowId";
            this.labelCowId.Size = new System.Drawing.Size(100, 20);
            this.labelCowId.Text = "label3";
            this.labelCowId.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // techLabel
            // 
            this.techLabel.ForeColor = System.Drawing.Color.White;
            this.techLabel.Location = new System.Drawing.Point(26, 228);
            this.techLabel.Name = "techLabel";
            this.techLabel.Size = new System.Drawing.Size(48, 20);
            this.techLabel.Text = "Tech";
            // 
            // techComboBox
            // 
            this.techComboBox.Location = new System.Drawing.Point(82, 225);
            this.techComboBox.Name = "techComboBox";
            this.techComboBox.Size = new System.Drawing.Size(128, 22);
            this.techComboBox.TabIndex = 29;
            this.techComboBox.SelectedIndexChanged += new System.EventHandler(this.techCombobox_SelectedIndexChanged);
            this.techComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.techComboBox_KeyPress);
            // 
            // PrevForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.techLabel);
            this.Controls.Add(this.techComboBox);
            this.Controls.Add(this.labelCowId);
            this.Controls.Add(this.buttonNewDCC);
            this.Controls.Add(this.buttonStore);
            this.Controls.Add(this.textBoxOldDCC);
            this.Controls.Add(this.labelNewDCC);
            this.Controls.Add(this.labelOldDCC);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrevForm";
            this.Text = "PREV Info";
            this.Load += new System.EventHandler(this.PrevForm_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PrevForm_KeyPress);
            this.ResumeLayout(false);

		}
		#endregion

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
            try
            {
                accepted = true;
                Close();
            }
            catch (Exception exc)
            {
                Translation.MsgBox.Show(Translation.Translator.XL2(exc.Message), Translation.Translator.XL2("Exception"));
            }
		}

		private void PrevForm_Load(object sender, System.EventArgs e)
		{
			try 
			{
				accepted = false;
				listBox1.Visible = true;
				ArrayList breedingEvents = cowRecord.getLazyEvents().asListLike(5);
				ArrayList offered = new ArrayList ();
				foreach (Events.Event ev in breedingEvents)
				{
					// Only events more than 15 days old are offered. With Today 1000, an event at
					// day 990 (10 days ago) is skipped and one at day 980 (20 days ago) is kept.
					int daysAgo = Overhead.Today - ev.days;
					if (daysAgo > 15)
					{
						offered.Add (ev);
					}					
				}
				// A plain string is added instead of binding a list. Selecting it makes the Event
				// cast in listBox1_SelectedIndexChanged throw, and that handler swallows the
				// exception.
				if (offered.Count == 0) 
				{
					listBox1.Items.Add(Translation.Translator.XL2("No breeding events"));
				}
				else
								
				{
					listBox1.DataSource = offered;
				}
			} 
			catch (Exception exc) 
			{
				Translation.MsgBox.Show(Translation.Translator.XL2(exc.Message), Translation.Translator.XL2("Exception"));
			} 
			// The captions are translated after the try block, so they update even when loading
			// the events failed.
			label1.Text = Translation.Translator.XL2("Select a breeding date below, or enter a DCC");
			buttonOK.Text = Translation.Translator.XL2("OK");
			label2.Text = Translation.Translator.XL2("Date") + "         " + Translation.Translator.XL2("Days Ago");
			buttonCancel.Text = Translation.Translator.XL2("Cancel");
			labelOldDCC.Text = Translation.Translator.XL2("Current DCC");
			labelNewDCC.Text = Translation.Translator.XL2("New DCC");
			buttonStore.Text = Translation.Translator.XL2("Store");
			this.Text = Translation.Translator.XL2("PREV Info");
		}

		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e) 
		{
			try 
			{
				Events.Event ev = (Events.Event) listBox1.SelectedItem;
				// The selected event's age in days becomes the new DCC and goes through the same
				// validation as typed input.
				int daysAgo = Overhead.Today - ev.days;
                buttonNewDCC.Text = daysAgo.ToString();
				validateDCC ();
			} 
			catch (Exception) 
			{
			}
		}

		public void SetCowRecord (CowRecord cowRecord) 
		{
			this.cowRecord = cowRecord;
			labelOldDCC.Text = Translation.Translator.XL2("Current DCC");
			textBoxOldDCC.Text = cowRecord.getItemAsString (Overhead.NDCC);
			labelCowId.Text = cowRecord.id;
		}

		private void cancelbutton_Click(object sender, System.EventArgs e)
		{
			try 
			{
				accepted = false;
				Close ();
			} 	
			catch (Exception exc) 
			{
				Translation.MsgBox.Show(Translation.Translator.XL2(exc.Message), Translation.Translator.XL2("Exception"));
			} 	
		}

		/// <summary>
		/// Digits typed anywhere on the form build the new DCC; the first digit replaces the
		/// starting "0", later ones append. Backspace removes the last digit, Enter stores when
		/// Store is enabled.
		/// </summary>
		private void PrevForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (Char.IsDigit (e.KeyChar)) 
			{
				if (firstKey) 
				{
                    buttonNewDCC.Text = e.KeyChar.ToString();
					firstKey = false;
				}
				else
				{
					buttonNewDCC.Text = buttonNewDCC.Text + e.KeyChar;
				}
			} 
			else 
			{
				// Backspace that empties the text leaves OK and Store disabled, because
				// validateDCC rejects empty text.
				if (e.KeyChar.Equals ('\b') && buttonNewDCC.Text.Length > 0)
				{	
				    buttonNewDCC.Text = buttonNewDCC.Text.Substring (0,buttonNewDCC.Text.Length-1);
				}		
				else 
				{
					// Enter acts only while Store is enabled. It returns before validateDCC
					// because buttonStore_Click closes the form.
					if (e.KeyChar.Equals ('\r') && buttonStore.Enabled)
					{
						e.Handled = true;
						this.buttonStore_Click (sender, null);
						return;
					}
				}
			}
			// Every key that reaches this point is marked handled, so no other key reaches the
			// controls.
			e.Handled = true;
			validateDCC ();
		}

		private void listBox1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			PrevForm_KeyPress (sender, e);
		}

		private void buttonStore_Click(object sender, System.EventArgs e)
		{
			this.store = true;
			// Reuses the OK path, so a stored result also has accepted set to true.
			this.buttonOK_Click (sender, e);
		}


		private void buttonNewDCC_Click(object sender, System.EventArgs e)
		{
			InitNumberForm form = new InitNumberForm ();
			form.Text = "";
			form.setLabel (Translation.Translator.XL2("Enter a DCC"));
			form.setText ("");
			form.ShowDialog ();
			// The dialog's text always replaces the current DCC, even when it is empty.
			buttonNewDCC.Text = form.getText ();
			form.Dispose ();
			validateDCC ();
		}

		private void validateDCC ()
		{
			// Both buttons start disabled, so an early return or a failure leaves them off.
			buttonOK.Enabled = false;
			buttonStore.Enabled = buttonOK.Enabled;
			try
			{
                if (buttonNewDCC.Text.Length == 0)
                {
                    return;
                }
				int days = 0;
				try
				{
					days = Convert.ToInt32 (buttonNewDCC.Text);
				}
				catch (Exception) {days = -1;}
				if (days >= 0) 
				{
					DateTime today = Overhead.dateForDays (Overhead.Today);
					// remark is the date lying days before today; a DCC of 30 gives the date 30
					// days ago.
					remark = Overhead.asDC305DateString (today, -days);
					buttonOK.Enabled = true;
				}
			}
			catch (Exception exc) 
			{
				Translation.MsgBox.Show(Translation.Translator.XL2(exc.Message), Translation.Translator.XL2("Exception"));
			}	
			// Keeps Store in step with whatever state OK ended in.
			buttonStore.Enabled = buttonOK.Enabled;
		}

		public void setTechList(int eventCode)
		{
			string [] techs = null;
			techComboBox.Items.Clear();
			// When eventTechs is null the combo stays empty but visible. It is hidden only when
			// loadEventTechs returns null.
			if (Services.herd.overhead.eventTechs != null)
			{
				techs = Services.herd.overhead.loadEventTechs(eventCode, 0);
				if (techs != null)
				{
					for (int i = 0; i < techs.Length; i++)
						techComboBox.Items.Add(techs[i]);
				}
				else
				{
					techComboBox.Visible = false;
					techLabel.Visible = false;
				}
			}
		    }


		private void techCombobox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{			
				if (techComboBox.SelectedIndex != -1)
					{   
					string s = techComboBox.SelectedItem.ToString();
					// tech is the text before the first space, or all of an item without one.
					int pos =  s.IndexOf(" ");
                    // An item such as "T1 North" gives tech "T1"; an item with no space gives its
                    // whole text.
                    tech = pos < 0 ? s : s.Substring(0,pos);
					}
			}
			catch (Exception)  
			{
			}
		}

		private void techComboBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
		}
	}
}
