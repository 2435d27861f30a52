/*
 * Collects a single technician code and breeding date that the caller applies to a whole set of
 * breedings. The constructor binds the herd's technician list, or disables the list when there is
 * none, and Load then swaps every caption for its translation. Post checks the technician and asks
 * for confirmation when the date is not today or lies more than two days from the last refresh.
 * Only then does it close with canceled false, while Cancel closes with canceled true. The caller
 * reads canceled, BredDate and Technician once the form has closed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CowCardAxim
{
    public class BreedingPostForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelTechnician;
        private System.Windows.Forms.Label labelBreedingDate;
        private System.Windows.Forms.Button buttonPost;
        private System.Windows.Forms.Label labelTechnicianNote;
        private System.Windows.Forms.Label labelBreedingDateNote;
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Starts false, becomes true only through Cancel, and is set false again by a completed
        /// post.
        /// </summary>
        public bool canceled = false;
        private System.Windows.Forms.ComboBox comboBoxTechnician;
        private Herd herd;
        private DateTimePicker m_picker;

        /// <summary>
        /// Reads the picker directly, time of day included, so the date checks in the Post handler
        /// see the same value the caller later gets.
        /// </summary>
        public DateTime BredDate
        {
            get
            {
                return (m_picker.Value);
            }
            set
            {
            }
        }

        public string Technician
        {
            get
            {
                return technician;
            }
            set
            {
            }
        }
        /// <summary>
        /// Stays empty unless a post runs with the technician list enabled.
        /// </summary>
        private string technician = "";

        public BreedingPostForm(Herd herd)
        {
            InitializeComponent();

            this.herd = herd;
            // With no technicians the list is disabled, and Post then skips the technician check
            // entirely.
            if (herd.overhead.techList == null || herd.overhead.techList.Count == 0)
            {
                comboBoxTechnician.Enabled = false;

            }
            else
            {
                comboBoxTechnician.DataSource = herd.overhead.techList;
            }
        }

        /// <summary>
        /// Only toggles the list; it does not bind or clear its items.
        /// </summary>
        public void setSelectTechEnabled(bool needsTechnicians)
        {
            this.comboBoxTechnician.Enabled = needsTechnicians;
        }

        /// <summary>
        /// Runs on the form's Load event, after InitializeComponent, so these translated texts
        /// replace the English defaults set there.
        /// </summary>
        private void LoadForm(object sender, EventArgs e)
        {
            labelTechnician.Text = Translation.Translator.XL2("Technician");
            labelBreedingDate.Text = Translation.Translator.XL2("Breeding Date");
            buttonPost.Text = Translation.Translator.XL2("Post");
            buttonCancel.Text = Translation.Translator.XL2("Cancel");
            labelTechnicianNote.Text = Translation.Translator.XL2("All breedings in this set are assigned a single technician.  You may override this assignment by tapping the set from the \"Posted\" tab.");
            labelBreedingDateNote.Text = Translation.Translator.XL2("All breedings in this set are assigned the same breeding date.  You may override this assignment by tapping the set from the \"Posted\" tab.");
            this.Text = Translation.Translator.XL2("Post Breedings");
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelTechnician = new System.Windows.Forms.Label();
            this.labelBreedingDate = new System.Windows.Forms.Label();
            this.buttonPost = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelTechnicianNote = new System.Windows.Forms.Label();
            this.labelBreedingDateNote = new System.Windows.Forms.Label();
            this.comboBoxTechnician = new System.Windows.Forms.ComboBox();
            this.m_picker = new System.Windows.Forms.DateTimePicker();
            this.SuspendLayout();
            // 
            // labelTechnician
            // 
            this.labelTechnician.ForeColor = System.Drawing.Color.Yellow;
            this.labelTechnician.Location = new System.Drawing.Point(3, 3);
            this.labelTechnician.Name = "labelTechnician";
            this.labelTechnician.Size = new System.Drawing.Size(115, 20);
            this.labelTechnician.Text = "Technician";
            // 
            // labelBreedingDate
            // 
            this.labelBreedingDate.ForeColor = System.Drawing.Color.Yellow;
            this.labelBreedingDate.Location = new System.Drawing.Point(3, 122);
            this.labelBreedingDate.Name = "labelBreedingDate";
            this.labelBreedingDate.Size = new System.Drawing.Size(115, 20);
            this.labelBreedingDate.Text = "Breeding Date";
            // 
            // buttonPost
            // 
            this.buttonPost.Location = new System.Drawing.Point(157, 271);
            this.buttonPost.Name = "buttonPost";
            this.buttonPost.Size = new System.Drawing.Size(80, 20);
            this.buttonPost.TabIndex = 5;
            this.buttonPost.Text = "Post";
            this.buttonPost.Click += new System.EventHandler(this.buttonPost_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(3, 271);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(80, 20);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelTechnicianNote
            // 
            this.labelTechnicianNote.ForeColor = System.Drawing.Color.White;
            this.labelTechnicianNote.Location = new System.Drawing.Point(3, 31);
            this.labelTechnicianNote.Name = "labelTechnicianNote";
            this.labelTechnicianNote.Size = new System.Drawing.Size(234, 83);
            this.labelTechnicianNote.Text = "All breedings in this set are assigned a single technician.  You may override thi" +
                "s assignment by tapping the set from the \"Posted\" tab.";
            this.labelTechnicianNote.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelBreedingDateNote
            // 
            this.labelBreedingDateNote.ForeColor = System.Drawing.Color.White;
            this.labelBreedingDateNote.Location = new System.Drawing.Point(3, 156);
            this.labelBreedingDateNote.Name = "labelBreedingDateNote";
            this.labelBreedingDateNote.Size = new System.Drawing.Size(234, 83);
            this.labelBreedingDateNote.Text = "All breedings in this set are assigned the same breeding date.  You may override" +
                " this assignment by tapping the set from the \"Posted\" tab.";
            this.labelBreedingDateNote.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboBoxTechnician
            // 
            this.comboBoxTechnician.Location = new System.Drawing.Point(125, 1);
            this.comboBoxTechnician.Name = "comboBoxTechnician";
            this.comboBoxTechnician.Size = new System.Drawing.Size(110, 22);
            this.comboBoxTechnician.TabIndex = 1;
            //
            // m_picker
            //
            m_picker.Format = DateTimePickerFormat.Short;
            m_picker.Location = new Point(125, 120);
            m_picker.Name = "m_picker";
            m_picker.Size = new Size(110, 22);
            m_picker.TabIndex = 8;
            // 
            // BreedingPostForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.SteelBlue;
            // Mono draws no caption on a 20-pixel button in its larger default font.
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(m_picker);
            this.Controls.Add(this.comboBoxTechnician);
            this.Controls.Add(this.labelBreedingDateNote);
            this.Controls.Add(this.labelTechnicianNote);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonPost);
            this.Controls.Add(this.labelBreedingDate);
            this.Controls.Add(this.labelTechnician);
            this.Name = "BreedingPostForm";
            this.Load += new System.EventHandler(this.LoadForm);
            this.Text = "Post Breedings";
            this.ResumeLayout(false);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            canceled = true;
            this.Close();
        }

        private void buttonPost_Click(object sender, EventArgs e)
        {
            // Every early return leaves the form open; only the final Close ends a post, so a
            // title-bar close after a refused attempt stays canceled.
            // When disabled, no technician check is made and the stored technician is left
            // unchanged.
            if (comboBoxTechnician.Enabled)
            {
                string techCode = null;
                int selectedIndex = comboBoxTechnician.SelectedIndex;
                // Index 0 is refused just like -1 (nothing chosen), so the first list entry can
                // never be posted.
                if (selectedIndex > 0)
                {
                    // For an item whose text is "123 Smith" the code is "123"; any exception here
                    // leaves the code null, and the user is told to choose a technician.
                    try
                    {
                        // The code is the text before the first space, or all of a text without one.
                        techCode = comboBoxTechnician.SelectedItem.ToString().Split(' ')[0].Trim();
                    }
                    catch (Exception)
                    {
                    }
                }
                if (techCode == null)
                {
                    MessageBox.Show(Translation.Translator.XL2("Must select technician!"));
                    return;
                }
                this.technician = techCode;
            }
            //
            // validate date:
            // 
            DateTime today = DateTime.Now;
            // Strips the time, so the accepted window runs from midnight today up to, but not
            // including, midnight tomorrow; today at 14:30 passes without a prompt, while
            // yesterday at any hour asks.
            today = new DateTime(today.Year, today.Month, today.Day);
            DateTime tomorrow = today.AddDays(1);
            if (this.BredDate < today || this.BredDate >= tomorrow)
            {
                DialogResult res;
                if (this.BredDate < today)
                {
                    res = MessageBox.Show(Translation.Translator.XL2("The breeding date you have entered")
                                            + " (" + this.BredDate.ToShortDateString() + ")" + Translation.Translator.XL2("is before your handheld's system date")
                                            + "(" + today.ToShortDateString() + ").\n\n"
                                            + Translation.Translator.XL2("Enter breedings with selected date?")
                            , Translation.Translator.XL2("Confirm Breeding Date"), MessageBoxButtons.YesNo,
                                 MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                }
                else
                {
                    res = MessageBox.Show(Translation.Translator.XL2("The breeding date you have entered")
                                            + " (" + this.BredDate.ToShortDateString() + ")" + Translation.Translator.XL2("is in the future according to your handheld's system date")
                                            + "(" + today.ToShortDateString() + ").\n\n"
                                            + Translation.Translator.XL2("Enter breedings with selected date?")
                            , Translation.Translator.XL2("Confirm Breeding Date"), MessageBoxButtons.YesNo,
                                 MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                }
                // Both date prompts default to Yes, so only an explicit No keeps the form open for
                // another edit.
                if (res == DialogResult.No)
                {
                    return;
                }
            }

            //
            // here to warn if breeding date is too far away from refresh date
            // i.e. the database on this machine may be too stale to use the date they selected
            if (herd.overhead.refreshTimestamp.Ticks > 0)
            {
                // Runs only when a refresh time is recorded (nonzero ticks); the distance is
                // absolute, so dates before and after the refresh count alike.
                long diffTicks = Math.Abs(this.BredDate.Ticks - herd.overhead.refreshTimestamp.Ticks);
                TimeSpan daysDiff = new TimeSpan(diffTicks);
                int maxDaysAway = 2;
                // Days counts whole days only: a refresh on the 1st at 08:00 and a breeding on the
                // 4th at 09:00 give 3 and prompt, while the 4th at 07:00 gives 2 and passes.
                if (daysDiff.Days > maxDaysAway)
                {
                    // Unlike the date prompts, this one defaults to No.
                    DialogResult res = MessageBox.Show(
                        Translation.Translator.XL2("Specified breeding date is more than") + " " + maxDaysAway + " " + Translation.Translator.XL2("days from the Last Refresh!") + "\n\n" +
                        Translation.Translator.XL2("Are you sure you want to use") + " " + this.BredDate.ToShortDateString() + " " + Translation.Translator.XL2("for the breeding date?"),
                        Translation.Translator.XL2("Confirm Breeding Date"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button2);
                    if (res.Equals(DialogResult.No))
                    {
                        return;
                    }
                }
            }

            // Reached only after every check passed or was confirmed.
            canceled = false;
            this.Close();
        }
    }
}
