/*
 * Records that a cow aborted, working from a count of days ago. The count is typed as digit keys
 * or entered through a number form. Each change runs updateOK, which derives the abort date and
 * remark, rebuilds the lactation checkbox and the reproduction code list, and enables OK and Store
 * only for valid input. SetCowRecord must run before the form loads, because updateOK reads the
 * cow record. The caller reads the results from accepted, store, remark, abortDate and tech, and
 * from getReproCode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Franson.BlueTools;


namespace CowCardAxim
{
	public class AbortForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		public string remark;
		/// <summary>
		/// Set true only by OK or Store, and reset to false on load and on Cancel.
		/// </summary>
		public bool accepted;
		/// <summary>
		/// Set by Store before it takes the same closing path as OK.
		/// </summary>
		public bool store;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelOldDCC;
		private System.Windows.Forms.TextBox textBoxOldDCC;
		private CowRecord cowRecord;
		private System.Windows.Forms.CheckBox checkBoxNewLactation;
		private System.Windows.Forms.ListBox listBoxReproCode;
		private System.Windows.Forms.Label labelReproCode;
		private System.Windows.Forms.Button buttonStore;
		private System.Windows.Forms.Button buttonDaysAgo;
		/// <summary>
		/// A day number, Overhead.Today minus the entered days ago.
		/// </summary>
		public int abortDate;
        private Label techLabel;
        private ComboBox techComboBox;
        /// <summary>
        /// Keeps the conception-date error to one message. Only buttonDaysAgo_Click clears it, so
        /// after one warning, typed digits skip that check.
        /// </summary>
        private bool alreadyWarned;
        public string tech;
        /// <summary>
        /// The first digit typed replaces the initial "0" text, and later digits append to it.
        /// </summary>
        private bool firstKey = true;

        public AbortForm(bool hideOK)
		{
			InitializeComponent();

			buttonOK.Visible = !hideOK;

			label1.Text = Translation.Translator.XL2("Enter days since cow aborted");
			buttonOK.Text = Translation.Translator.XL2("OK");
			buttonCancel.Text = Translation.Translator.XL2("Cancel");
			labelOldDCC.Text = Translation.Translator.XL2("Current DCC");
			checkBoxNewLactation.Text = Translation.Translator.XL2("Start new lactation");
			labelReproCode.Text = Translation.Translator.XL2("Select reproduction code");
			buttonStore.Text = Translation.Translator.XL2("Store");
			this.Text = Translation.Translator.XL2("Abort");
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelOldDCC = new System.Windows.Forms.Label();
            this.textBoxOldDCC = new System.Windows.Forms.TextBox();
            this.checkBoxNewLactation = new System.Windows.Forms.CheckBox();
            this.listBoxReproCode = new System.Windows.Forms.ListBox();
            this.labelReproCode = new System.Windows.Forms.Label();
            this.buttonStore = new System.Windows.Forms.Button();
            this.buttonDaysAgo = new System.Windows.Forms.Button();
            this.techLabel = new System.Windows.Forms.Label();
            this.techComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.Color.Yellow;
            this.label1.Location = new System.Drawing.Point(0, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(240, 31);
            this.label1.Text = "Enter days since cow aborted";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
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
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.buttonCancel.Location = new System.Drawing.Point(3, 271);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(77, 20);
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.cancelbutton_Click);
            // 
            // labelOldDCC
            // 
            this.labelOldDCC.ForeColor = System.Drawing.Color.White;
            this.labelOldDCC.Location = new System.Drawing.Point(31, 9);
            this.labelOldDCC.Name = "labelOldDCC";
            this.labelOldDCC.Size = new System.Drawing.Size(100, 20);
            this.labelOldDCC.Text = "Current DCC";
            // 
            // textBoxOldDCC
            // 
            this.textBoxOldDCC.Enabled = false;
            this.textBoxOldDCC.Location = new System.Drawing.Point(146, 6);
            this.textBoxOldDCC.Name = "textBoxOldDCC";
            this.textBoxOldDCC.Size = new System.Drawing.Size(64, 21);
            this.textBoxOldDCC.TabIndex = 5;
            this.textBoxOldDCC.Text = "0";
            // 
            // checkBoxNewLactation
            // 
            this.checkBoxNewLactation.ForeColor = System.Drawing.Color.White;
            this.checkBoxNewLactation.Location = new System.Drawing.Point(30, 89);
            this.checkBoxNewLactation.Name = "checkBoxNewLactation";
            this.checkBoxNewLactation.Size = new System.Drawing.Size(182, 24);
            this.checkBoxNewLactation.TabIndex = 4;
            this.checkBoxNewLactation.Text = "Start new lactation";
            this.checkBoxNewLactation.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.checkBoxNewLactation_KeyPress);
            // 
            // listBoxReproCode
            // 
            this.listBoxReproCode.Location = new System.Drawing.Point(30, 143);
            this.listBoxReproCode.Name = "listBoxReproCode";
            this.listBoxReproCode.Size = new System.Drawing.Size(180, 86);
            this.listBoxReproCode.TabIndex = 3;
            this.listBoxReproCode.SelectedIndexChanged += new System.EventHandler(this.listBoxReproCode_SelectedIndexChanged);
            this.listBoxReproCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.listBoxReproCode_KeyPress);
            // 
            // labelReproCode
            // 
            this.labelReproCode.ForeColor = System.Drawing.Color.Yellow;
            this.labelReproCode.Location = new System.Drawing.Point(30, 121);
            this.labelReproCode.Name = "labelReproCode";
            this.labelReproCode.Size = new System.Drawing.Size(180, 18);
            this.labelReproCode.Text = "Select reproduction code";
            this.labelReproCode.TextAlign = System.Drawing.ContentAlignment.TopCenter;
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
            // buttonDaysAgo
            // 
            this.buttonDaysAgo.BackColor = System.Drawing.Color.White;
            this.buttonDaysAgo.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.buttonDaysAgo.Location = new System.Drawing.Point(88, 60);
            this.buttonDaysAgo.Name = "buttonDaysAgo";
            this.buttonDaysAgo.Size = new System.Drawing.Size(64, 21);
            this.buttonDaysAgo.TabIndex = 0;
            this.buttonDaysAgo.Text = "0";
            this.buttonDaysAgo.Click += new System.EventHandler(this.buttonDaysAgo_Click);
            // 
            // techLabel
            // 
            this.techLabel.ForeColor = System.Drawing.Color.White;
            this.techLabel.Location = new System.Drawing.Point(27, 237);
            this.techLabel.Name = "techLabel";
            this.techLabel.Size = new System.Drawing.Size(48, 20);
            this.techLabel.Text = "Tech";
            // 
            // techComboBox
            // 
            this.techComboBox.Location = new System.Drawing.Point(83, 234);
            this.techComboBox.Name = "techComboBox";
            this.techComboBox.Size = new System.Drawing.Size(128, 22);
            this.techComboBox.TabIndex = 27;
            this.techComboBox.SelectedIndexChanged += new System.EventHandler(this.techCombobox_SelectedIndexChanged);
            this.techComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.techComboBox_KeyPress);
            // 
            // AbortForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.techLabel);
            this.Controls.Add(this.techComboBox);
            this.Controls.Add(this.buttonDaysAgo);
            this.Controls.Add(this.buttonStore);
            this.Controls.Add(this.labelReproCode);
            this.Controls.Add(this.listBoxReproCode);
            this.Controls.Add(this.checkBoxNewLactation);
            this.Controls.Add(this.textBoxOldDCC);
            this.Controls.Add(this.labelOldDCC);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AbortForm";
            this.Text = "ABORT";
            this.Load += new System.EventHandler(this.AbortForm_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.AbortForm_KeyPress);
            this.ResumeLayout(false);

        }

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

		/// <summary>
		/// Running updateOK here sets the buttons and lists for the initial "0" day count.
		/// </summary>
		private void AbortForm_Load(object sender, System.EventArgs e)
		{
			try
			{
				accepted = false;

				// Until a day count is entered, remark holds today's date in display form.
				DateTime date = Overhead.dateForDays(Overhead.Today);
				this.remark = Overhead.asDC305DateDisplayString(date);

				updateOK();
			}
			catch (Exception exc)
			{
				Translation.MsgBox.Show(Translation.Translator.XL2(exc.Message), Translation.Translator.XL2("Exception"));
			}
		}

		/// <summary>
		/// A bull-pen cow gets no reproduction code list, and a hidden list lets updateOK enable OK
		/// without a selection.
		/// </summary>
		public void SetCowRecord(CowRecord cowRecord)
		{
			this.cowRecord = cowRecord;

			labelOldDCC.Text = Translation.Translator.XL2("Current DCC");
			textBoxOldDCC.Text = cowRecord.getItemAsString(Overhead.NDCC);

			int pen = cowRecord.getItemAsNumber(Overhead.NPEN);
			if(cowRecord.overhead.isBullPen(pen))
			{
				listBoxReproCode.Visible = false;
				labelReproCode.Visible = false;
			} //if bull pen

			updateOK();
		}

		private void updateOK()
		{
			updateOK(true);
		}

		/// <summary>
		/// deepUpdate false skips rebuilding the lactation box and code list, because
		/// updateReproCodes clears the selection that the list's own change event is reporting.
		/// </summary>
		private void updateOK(bool deepUpdate)
		{
			// Both buttons start disabled, so any early return leaves them disabled.
			buttonOK.Enabled = false;
			buttonStore.Enabled = buttonOK.Enabled;

			try
			{
				// An empty count, for example after backspacing every digit, still refreshes the
				// box and list, using abort date 0.
				if(buttonDaysAgo.Text.Length == 0)
				{
					if(deepUpdate)
					{
						updateLactation(0);
						updateReproCodes();
					}
					return;
				}

				int daysAgo = 0;
				try
				{
					// Text that does not parse gives -1, so OK and Store stay disabled.
					daysAgo = System.Convert.ToInt32(buttonDaysAgo.Text);
				}
				catch (Exception )
				{
					daysAgo = -1;
				}

				if (daysAgo >= 0)
				{
					DateTime date = Overhead.dateForDays(Overhead.Today);
					this.remark = Overhead.asDC305DateString(date, -daysAgo);

					// For example, Today 5000 with 3 days ago gives abort date 4997.
					int abortDate = Overhead.Today - daysAgo;
					this.abortDate = abortDate;

					int conceptionDate = cowRecord.getItemAsNumber(Overhead.NCDAT);
					// Returning here leaves both buttons disabled and skips the rebuild until the
					// next update.
					if(!alreadyWarned && abortDate < conceptionDate)
					{
						alreadyWarned = true;
						buttonOK.Enabled = false;
						buttonStore.Enabled = buttonOK.Enabled;
						Translation.MsgBox.Show(Translation.Translator.XL2("Error!\n\nThe entered abort date precedes the conception date!"),
							Translation.Translator.XL2("Error"));
						return;
					}

					if(deepUpdate)
					{
						updateLactation(abortDate);
						updateReproCodes();
					}

					if(listBoxReproCode.Visible)
					{
						buttonOK.Enabled = listBoxReproCode.SelectedItem != null && !listBoxReproCode.SelectedItem.ToString().Trim().Equals(string.Empty);
					}
					else
					{
						buttonOK.Enabled = true;
					}
				}
			}
			catch (Exception exc)
			{
				Translation.MsgBox.Show(Translation.Translator.XL2(exc.Message), Translation.Translator.XL2("Exception"));
			}

			buttonStore.Enabled = buttonOK.Enabled;
		} //updateOK

		/// <summary>
		/// Dry when the NRC item is 6 or the NDDAT item is positive.
		/// </summary>
		private bool isDry()
		{
			int rc = cowRecord.getItemAsNumber(Overhead.NRC);
			return rc == 6 || cowRecord.getItemAsNumber(Overhead.NDDAT) > 0;
		}

		/// <summary>
		/// A dry cow gets a new lactation forced on and hidden. An abort within 152 days of
		/// conception gets it forced off and hidden. Otherwise the box is shown, keeping its
		/// current check.
		/// </summary>
		private void updateLactation(int abortDate)
		{
			bool dry = isDry();
			if(dry) //must start new lactation when dry
			{
				checkBoxNewLactation.Checked = true;
				checkBoxNewLactation.Visible = false;
				return;
			}

			int conceptionDate = cowRecord.getItemAsNumber(Overhead.NCDAT);
			// Within 152 days of conception no new lactation is allowed. For example, conception 1000
			// and abort 1100 hides the box unchecked.
			if(abortDate - conceptionDate < 152) // 152 is 5 months + 2 days.
			{
				checkBoxNewLactation.Checked = false;
				checkBoxNewLactation.Visible = false;
				return;
			}

			checkBoxNewLactation.Visible = true;
		} //updateLactation

		/// <summary>
		/// New lactation adds 10. No selection adds 4. Otherwise the code adds index+1, except Dry
		/// at index 4, which adds 6. For example, new lactation with Open/OK gives 13, and Dry
		/// alone gives 6.
		/// </summary>
		public int getReproCode()
		{
			cowRecord.getItemAsNumber(Overhead.NPEN);

			bool newLactation = checkBoxNewLactation.Checked;
			int code = 0;
			if(newLactation)
			{
				code = 10;
			} //if new lactation

			if(listBoxReproCode.SelectedItem == null || listBoxReproCode.SelectedItem.ToString().Trim().Equals(string.Empty))
			{
				code = code + 4;
			}
			else
			{
				code = code + listBoxReproCode.SelectedIndex + 1;
				if(listBoxReproCode.SelectedIndex == 4)
				{
					code++;
				} //if dry
			}

			return code;
		} //getReproCode

		private void cancelbutton_Click(object sender, System.EventArgs e)
		{
			try
			{
				accepted = false;
				Close();
			}
			catch (Exception exc)
			{
				Translation.MsgBox.Show(Translation.Translator.XL2(exc.Message), Translation.Translator.XL2("Exception"));
			}
		}

		/// <summary>
		/// Also runs for key presses on the code list and the checkbox. Digits append, backspace
		/// drops the last character, and every key is marked handled.
		/// </summary>
		private void AbortForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (char.IsDigit(e.KeyChar))
			{
				if (firstKey)
				{
					buttonDaysAgo.Text = e.KeyChar.ToString();
					firstKey = false;
				}
				else
				{
					buttonDaysAgo.Text += e.KeyChar;
				}
			}
			else if (e.KeyChar.Equals('\b'))
			{
				if (buttonDaysAgo.Text.Length > 0)
				{
					buttonDaysAgo.Text = buttonDaysAgo.Text.Substring(0, buttonDaysAgo.Text.Length-1);
				}
			}

			e.Handled = true;
			updateOK();
		}

		/// <summary>
		/// When the overhead tech list is not loaded, the combo stays visible but empty. Both
		/// controls are hidden only when loadEventTechs returns null.
		/// </summary>
		public void setTechList(int eventCode)
		{
			string[] techs = null;
			techComboBox.Items.Clear();

			if (Services.herd.overhead.eventTechs != null)
			{
				techs = Services.herd.overhead.loadEventTechs(eventCode, 0);

				if (techs != null)
				{
					for (int i = 0; i < techs.Length; ++i)
					{
						techComboBox.Items.Add(techs[i]);
					}
				}
				else //if no techs, then no field
				{
					techComboBox.Visible = false;
					techLabel.Visible = false;
				}
			} //if tech list loaded
		} //setTechList

		/// <summary>
		/// getReproCode maps codes from item positions, so this order is fixed. Dry exists at index
		/// 4 only when the NDDAT item is positive.
		/// </summary>
		private void updateReproCodes()
		{
			listBoxReproCode.SelectedItem = null;
			listBoxReproCode.SelectedIndex = -1;
			listBoxReproCode.Items.Clear();
			listBoxReproCode.Items.Add(Translation.Translator.XL2("NoBred"));
			listBoxReproCode.Items.Add(Translation.Translator.XL2("Fresh"));
			listBoxReproCode.Items.Add(Translation.Translator.XL2("Open/OK"));
			listBoxReproCode.Items.Add(Translation.Translator.XL2("Bred"));
			int dryDate = cowRecord.getItemAsNumber(Overhead.NDDAT);
			if(dryDate > 0)
			{
				listBoxReproCode.Items.Add(Translation.Translator.XL2("Dry"));
			} //if cow is dry
		} //updateReproCodes

		private void listBoxReproCode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updateOK(false);
		}

		private void listBoxReproCode_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			AbortForm_KeyPress(sender, e);
		} //listBoxReproCode_KeyPress

		private void checkBoxNewLactation_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			AbortForm_KeyPress(sender, e);
		} //checkBoxNewLactation_KeyPress

		private void buttonStore_Click(object sender, System.EventArgs e)
		{
			store = true;
			buttonOK_Click(sender, e);
		} //buttonStore_Click

		/// <summary>
		/// Clearing alreadyWarned makes a fresh entry face the conception-date check again.
		/// </summary>
		private void buttonDaysAgo_Click(object sender, System.EventArgs e)
		{
			InitNumberForm nf = new InitNumberForm();
			nf.Text = "";
			nf.setLabel(Translation.Translator.XL2("Enter Days ago"));
			nf.setText("");
			nf.ShowDialog();
			buttonDaysAgo.Text = nf.getText(); 
			nf.Dispose();
            alreadyWarned = false;
			updateOK();
		}

        private void techCombobox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // With no selection (-1), tech keeps its previous value.
                if (techComboBox.SelectedIndex != -1)
                {
                    string sv = techComboBox.SelectedItem.ToString();
                    // tech takes the text before the first space, or all of an item without one.
                    int p = sv.IndexOf(" ");
                    tech = p < 0 ? sv : sv.Substring(0, p);
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void techComboBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        } //techComboBox_KeyPress

    } //class AbortForm
} //namespace CowCardAxim
