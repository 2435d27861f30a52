/*
 * A modal form that collects a starting sample, a pen and a milking number for posting a turn.
 * Each value button opens an InitIdForm entry dialog and keeps the entered text as its own label.
 * Post checks that the milking number is 1 to 4. It then warns when the planned sample range hits
 * numbers already in samplesIndex. Only then does it copy the three button texts into the public
 * fields and close. The caller reads canceled and those fields after the form has closed.
 */
using System;
using System.Drawing ;
using System.Collections ;
using System.ComponentModel ;
using System.Windows.Forms ;
using System.Data ;

namespace PocketTester
{
	/// <summary>
	/// Summary description for PostTurnForm.
	/// </summary>
	public class PostTurnForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Starts false and is set true only by Cancel; closing the form any other way leaves it
		/// false with the three result strings still empty.
		/// </summary>
		public bool canceled = false;
		public string startingSample = "";
		public string penAssignment = "";
		public string milkingNumber = "";
		private System.Windows.Forms.Label labelStartingSample;
		private System.Windows.Forms.Label labelPenAssignment;
		private System.Windows.Forms.Button buttonPost;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonStartingSample;
		private System.Windows.Forms.Button buttonPenAssignment;
		private System.Windows.Forms.Button buttonMilkingNumber;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label labelMilkingNumber;
		/// <summary>
		/// Keys are sample numbers already in use, as strings; when null, the duplicate check finds
		/// nothing.
		/// </summary>
		private Hashtable samplesIndex = null;
		/// <summary>
		/// Sets how many consecutive sample numbers the duplicate check covers.
		/// </summary>
		private int numberOfFilledStalls = 0;
		private static string notNumberMessage = Translator.XL2("Not Number");

		public PostTurnForm(string lastSample, string lastPen, string milkingNumber, Hashtable samplesIndex, int numberOfFilledStalls)
		{
			// Must run before the lines below, because it creates the buttons whose texts they
			// set.
			InitializeComponent();
			this.buttonStartingSample.Text = lastSample;
			this.buttonPenAssignment.Text = lastPen;
            this.buttonMilkingNumber.Text = milkingNumber;
			this.samplesIndex = samplesIndex;
			this.numberOfFilledStalls = numberOfFilledStalls;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelStartingSample = new System.Windows.Forms.Label();
			this.labelPenAssignment = new System.Windows.Forms.Label();
			this.buttonPost = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.buttonStartingSample = new System.Windows.Forms.Button();
			this.buttonPenAssignment = new System.Windows.Forms.Button();
			this.buttonMilkingNumber = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.labelMilkingNumber = new System.Windows.Forms.Label();
			// 
			// labelStartingSample
			// 
			this.labelStartingSample.ForeColor = System.Drawing.Color.Yellow;
			this.labelStartingSample.Location = new System.Drawing.Point(3, 3);
			this.labelStartingSample.Size = new System.Drawing.Size(153, 20);
			this.labelStartingSample.Text = "Starting Sample";
			// 
			// labelPenAssignment
			// 
			this.labelPenAssignment.ForeColor = System.Drawing.Color.Yellow;
			this.labelPenAssignment.Location = new System.Drawing.Point(3, 89);
			this.labelPenAssignment.Size = new System.Drawing.Size(153, 20);
			this.labelPenAssignment.Text = "Pen Assignment";
			// 
			// buttonPost
			// 
			this.buttonPost.Location = new System.Drawing.Point(157, 271);
			this.buttonPost.Size = new System.Drawing.Size(80, 20);
			this.buttonPost.Text = "Post Turn";
			this.buttonPost.Click += new System.EventHandler(this.buttonPost_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(3, 271);
			this.buttonCancel.Size = new System.Drawing.Size(80, 20);
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(3, 28);
			this.label1.Size = new System.Drawing.Size(234, 55);
			this.label1.Text = "All cows in the turn are assigned a sample number consecutively indexed from this" +
				" initial value.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.Color.White;
			this.label2.Location = new System.Drawing.Point(3, 113);
			this.label2.Size = new System.Drawing.Size(234, 55);
			this.label2.Text = "All cows in the turn are assigned to this pen.  You may override individual pen a" +
				"ssignments by tapping the turn from the \"Posted\" tab.";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// buttonStartingSample
			// 
			this.buttonStartingSample.BackColor = System.Drawing.Color.White;
			this.buttonStartingSample.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonStartingSample.Location = new System.Drawing.Point(162, 3);
			this.buttonStartingSample.Size = new System.Drawing.Size(75, 21);
			this.buttonStartingSample.Click += new System.EventHandler(this.buttonStartingSample_Click);
			// 
			// buttonPenAssignment
			// 
			this.buttonPenAssignment.BackColor = System.Drawing.Color.White;
			this.buttonPenAssignment.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonPenAssignment.Location = new System.Drawing.Point(162, 89);
			this.buttonPenAssignment.Size = new System.Drawing.Size(75, 21);
			this.buttonPenAssignment.Click += new System.EventHandler(this.buttonPenAssignment_Click);
			// 
			// buttonMilkingNumber
			// 
			this.buttonMilkingNumber.BackColor = System.Drawing.Color.White;
			this.buttonMilkingNumber.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonMilkingNumber.Location = new System.Drawing.Point(162, 184);
			this.buttonMilkingNumber.Size = new System.Drawing.Size(75, 21);
			this.buttonMilkingNumber.Click += new System.EventHandler(this.buttonMilkingNumber_Click);
			// 
			// label3
			// 
			this.label3.ForeColor = System.Drawing.Color.White;
			this.label3.Location = new System.Drawing.Point(3, 208);
			this.label3.Size = new System.Drawing.Size(234, 55);
			this.label3.Text = "All cows in the turn are assigned to this milking number.";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelMilkingNumber
			// 
			this.labelMilkingNumber.ForeColor = System.Drawing.Color.Yellow;
			this.labelMilkingNumber.Location = new System.Drawing.Point(3, 184);
			this.labelMilkingNumber.Size = new System.Drawing.Size(153, 20);
			this.labelMilkingNumber.Text = "Milking Number";
			// 
			// PostTurnForm
			// 
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular); // the device's Tahoma: Mono's default font does not fit the 20-pixel buttons
			this.Controls.Add(this.buttonMilkingNumber);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.labelMilkingNumber);
			this.Controls.Add(this.buttonPenAssignment);
			this.Controls.Add(this.buttonStartingSample);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonPost);
			this.Controls.Add(this.labelPenAssignment);
			this.Controls.Add(this.labelStartingSample);
			this.Text = "Post Turn";
		}
		#endregion

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.canceled = true;
			this.Close();
		}

		private void buttonPost_Click(object sender, System.EventArgs e)
		{
			byte milkingNumber;
			try
			{
				// Text that is not a number, or lies outside 0 to 255, makes Byte.Parse throw; the
				// general catch below shows the not-number message. For example "300" gets that
				// message, while "5" gets the 1-4 warning.
				milkingNumber = System.Byte.Parse(this.buttonMilkingNumber.Text);
				if(milkingNumber < 1 || milkingNumber > 4)
				{
					// Thrown only to reach the first catch; that catch must stay above the general
					// one, or the range warning never shows.
					throw new System.Data.InvalidExpressionException();
				}
			}
			catch(System.Data.InvalidExpressionException)
			{
				MessageBox.Show("Milking # must be a value 1-4", "Warning");
				return;
			}
			catch(System.Exception)
			{
				MessageBox.Show(notNumberMessage, "Milking #");
				return;
			}


			//Let's check for duplicate sample numbers
			string startingSample = this.buttonStartingSample.Text;
			if(!startingSample.Equals(string.Empty))
			{
				// The text is parsed as a float and truncated, so "100.7" starts at 100; text that
				// is not a number throws here, since no catch surrounds this parse.
				int startingIndex = (int)float.Parse(startingSample);
				// Checks the block the next numbers would take, e.g. start 100 with 5 filled
				// stalls checks 100 to 104, the range the message shows.
				int endingIndex = startingIndex + this.numberOfFilledStalls;
				for(int i = startingIndex; i < endingIndex; i++)
				{
					if(samplesIndex != null && samplesIndex.ContainsKey(i.ToString()))
					{
						//Found a duplicate!!!
						if(DialogResult.Yes.Equals(MessageBox.Show("One or more sample numbers in the range\n\n[" +
							startingSample + " - " + (endingIndex - 1).ToString() + "]\n\nhave already been assigned!\n\nAre you sure you want to post records with duplicate sample numbers?",
							"Duplicate Sample", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2)))
						{
							//They say yes, but are they really really sure?
							if(DialogResult.No.Equals(MessageBox.Show("Are you absolutely sure you want to post records with duplicate sample numbers?",
								"Duplicate Sample", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2)))
							{
								return;
							}
						}
						else
						{
							return;
						}
						// Once the user has confirmed twice, the scan stops so that no more
						// warnings appear for this range.
						break;
					}
				}
			}

			// Reached only after both checks pass; the results are taken from the button texts as
			// they are now.
			this.canceled = false;
			this.startingSample = this.buttonStartingSample.Text;
			this.penAssignment = this.buttonPenAssignment.Text;
			this.milkingNumber	= this.buttonMilkingNumber.Text;
			this.Close();
		}

		private void buttonStartingSample_Click(object sender, System.EventArgs e)
		{
			InitIdForm f = new InitIdForm(false);
			f.Text = "Starting Sample";
			f.setText(this.buttonStartingSample.Text);
			f.ShowDialog();
			// The flag and the text are read before Dispose, which releases the form.
			bool canceled = f.cancelled;
			string result = f.getText();
			f.Dispose();
			if(canceled)
				return;
			this.buttonStartingSample.Text = result;
		}

		private void buttonPenAssignment_Click(object sender, System.EventArgs e)
		{
			InitIdForm f = new InitIdForm(false);
			f.Text = "Pen";
			f.setText(this.buttonPenAssignment.Text);
			f.setMinimumValue(1);
			f.ShowDialog();
			bool canceled = f.cancelled;
			string result = f.getText();
			f.Dispose();
			if(canceled)
				return;
			this.buttonPenAssignment.Text = result;			
		}

		private void buttonMilkingNumber_Click(object sender, System.EventArgs e)
		{
			// Asks for confirmation first; answering No leaves the milking number as it was
			// without opening the entry dialog.
			DialogResult drChange = MessageBox.Show("Are you sure you want to change the Milking Number?", "Milking Number",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			if(drChange.Equals(DialogResult.No))
				return;

			string previousMilkingNumber = this.buttonMilkingNumber.Text;

			InitIdForm f = new InitIdForm(false);
		    f.Text = "Milking Number";
            f.setText(this.buttonMilkingNumber.Text);
			f.setMinimumValue(1);
			f.ShowDialog();
			bool canceled = f.cancelled;
			string result = f.getText();
			f.Dispose();
			if(canceled)
				return;
			this.buttonMilkingNumber.Text = result;

			// The notice appears only when the new text differs from the old, so re-entering the
			// same number is silent.
			if(!previousMilkingNumber.Equals(result))
				MessageBox.Show("Milking Number has been changed to " + result + ".", "Milking Number");
		}

	}
}
