/*
 * Checks whether a cow's pen in its DC305 record matches the herd's current pen and logs pen
 * sightings and moves through Prevayler.Transaction.persistAsXml. Callers load the pen list with
 * setPens, then call validate for a cow card. validate returns true when the pens match or
 * validationMode skips the question. Otherwise it fills the label and buttons and leaves the form
 * ready to show. Each button handler logs a record, changes the herd's current pen or changes
 * validationMode, and that mode carries over to later validate calls on the same instance.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CowCardAxim
{
	public class ValidatePenDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonNewPen;

		/// <summary>
		/// Copied from the cow record by validate and written as the cowID column of every log
		/// entry; cowId is only shown in the label.
		/// </summary>
		private int intId;					// Primary key for pen record log
		/// <summary>
		/// A string id is turned into an int when it parses; otherwise it stays as it was.
		/// </summary>
		private object cowId = 0;

		private Herd herd;
		private CowCard cowCard;
		private bool expertMode;
		/// <summary>
		/// Read at the start of validate and changed by the two "don't ask" buttons.
		/// </summary>
		public ValidationMode validationMode;

		PenListForm penListForm = new PenListForm();

		private string pathname;

		public static string filename = "\\PENRECORD.CSV";
		/// <summary>
		/// Column names for the log; every tags array must list its five values in this order.
		/// </summary>
		static string[] headers = new string[] {"cowID",
			"enteredTimestamp",
			"scanPen",
			"moveFlag",
			"ObjectType"}; // for prevayler

		private System.Windows.Forms.Button buttonChangeDC305;
		private System.Windows.Forms.Button buttonLeaveDc305;
		private System.Windows.Forms.Button buttonDontAsk;
		private System.Windows.Forms.Button buttonReassignPen;
		private System.Windows.Forms.Button buttonDontAskExpert;
		private System.Windows.Forms.Button buttonViewRecord;

		public ValidatePenDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// An empty or null pen list disables the reassign button, so its handler never opens an
		/// empty list.
		/// </summary>
		public void setPens(IList pens, ArrayList penLabels, bool expertMode) 
		{
			this.expertMode = expertMode;
			if (pens != null && pens.Count > 0) 
			{
				penListForm.setPens(pens, penLabels);
				buttonReassignPen.Enabled = true;
			} 
			else
				buttonReassignPen.Enabled = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				penListForm.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// herd first comes from the card, for the expert button and pathname, and is then replaced
		/// by Services.herd for every comparison and log entry.
		/// </summary>
		public bool validate(CowCard cowCard)
		{
			herd = cowCard.herd;
			// A current pen of -1 means no pen is known, so expert mode cannot be offered.
			buttonDontAskExpert.Enabled = herd != null && herd.currentPen != -1 && expertMode;
			pathname = Services.dirName + '\\' + cowCard.herd.overhead.herdId + filename;
			this.cowCard = cowCard;
			herd = Services.herd;
			intId = cowCard.cowRecord.intId;
			cowId = cowCard.cowRecord.id;
			try 
			{
				if (cowId is string)
					cowId = Int32.Parse(cowId.ToString());
			} 
			catch (Exception) {}
      
			// Log the user's choice in a file
			if (validationMode == ValidationMode.DontAsk)
			{
				object[] tags = new object[] {intId,
												  System.DateTime.Now,
												  herd.currentPen,
												  false,
												  "PenRecord"};
				Prevayler.Transaction.persistAsXml(headers, tags);
				return true;
			}
			if (validationMode == ValidationMode.Expert)
			{
				// With no current pen, expert mode drops back to Normal for this and later calls.
				if (herd.currentPen != -1)
				{
					object[] tags = new object[] {intId,
													  System.DateTime.Now,
													  herd.currentPen,
													  true,
													  "PenRecord"};
					Prevayler.Transaction.persistAsXml(headers, tags);
					return true;
				} 
				else				// expert mode not allowed
					validationMode = ValidationMode.Normal;
			} 
			// Example: record pen 5 and current pen 7 give a mismatch, so the buttons read "Assign
			// DC305 Pen as 7" and "Keep DC305 Pen as 5", and validate returns false.
			cowCard.assignedPen = cowCard.cowRecord.getItemAsNumber(Overhead.NPEN);
			bool bMatch = (cowCard.assignedPen == herd.currentPen);
			if (!bMatch) 
			{
				label1.Text = "Cow ID= " + cowId + "\r\nPen in DC305= " + cowCard.assignedPen + 
					"\r\nCurrent Pen= " + herd.currentPen;
				buttonChangeDC305.Text = "Assign DC305 Pen as " + herd.currentPen;
				buttonLeaveDc305.Text = "Keep DC305 Pen as " + cowCard.assignedPen;
				// Without a current pen, neither choice has a pen to log.
				if (herd.currentPen == -1) 
				{
					buttonChangeDC305.Enabled = false;
					buttonLeaveDc305.Enabled = false;
				} 
				else 
				{
					buttonChangeDC305.Enabled = true;
					buttonLeaveDc305.Enabled = true;
				}
			} 
			else 
			{
				// Pens Match -- but we still need to record sightings of cows even if
				// they don't need to be in a new pen. Cow visits table shows pen in which animal
				// was sighted.
				object[] tags = new object[] {intId,
												    System.DateTime.Now,
												    herd.currentPen,
												    false,
												    "PenRecord"};
				Prevayler.Transaction.persistAsXml(headers, tags);
			}

			return (bMatch); 
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.buttonChangeDC305 = new System.Windows.Forms.Button();
			this.buttonNewPen = new System.Windows.Forms.Button();
			this.buttonLeaveDc305 = new System.Windows.Forms.Button();
			this.buttonDontAsk = new System.Windows.Forms.Button();
			this.buttonViewRecord = new System.Windows.Forms.Button();
			this.buttonReassignPen = new System.Windows.Forms.Button();
			this.buttonDontAskExpert = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(240, 46);
			this.label1.Text = "Cow ID = 1\r\nPen in DC305 = 1\r\nCurrent Pen = -1";
			// 
			// buttonChangeDC305
			// 
			this.buttonChangeDC305.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonChangeDC305.Location = new System.Drawing.Point(14, 47);
			this.buttonChangeDC305.Name = "buttonChangeDC305";
			this.buttonChangeDC305.Size = new System.Drawing.Size(208, 31);
			this.buttonChangeDC305.TabIndex = 5;
			this.buttonChangeDC305.Text = "Assign DC305 Pen as ";
			this.buttonChangeDC305.Click += new System.EventHandler(this.buttonChangeDC305_Click);
			// 
			// buttonNewPen
			// 
			this.buttonNewPen.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonNewPen.Location = new System.Drawing.Point(14, 143);
			this.buttonNewPen.Name = "buttonNewPen";
			this.buttonNewPen.Size = new System.Drawing.Size(208, 31);
			this.buttonNewPen.TabIndex = 4;
			this.buttonNewPen.Text = "I\'m in a new pen";
			this.buttonNewPen.Click += new System.EventHandler(this.buttonNewPen_Click);
			// 
			// buttonLeaveDc305
			// 
			this.buttonLeaveDc305.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonLeaveDc305.Location = new System.Drawing.Point(14, 79);
			this.buttonLeaveDc305.Name = "buttonLeaveDc305";
			this.buttonLeaveDc305.Size = new System.Drawing.Size(208, 31);
			this.buttonLeaveDc305.TabIndex = 6;
			this.buttonLeaveDc305.Text = "Keep DC305 Pen as";
			this.buttonLeaveDc305.Click += new System.EventHandler(this.buttonLeaveDc305_Click);
			// 
			// buttonDontAsk
			// 
			this.buttonDontAsk.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonDontAsk.Location = new System.Drawing.Point(14, 175);
			this.buttonDontAsk.Name = "buttonDontAsk";
			this.buttonDontAsk.Size = new System.Drawing.Size(208, 31);
			this.buttonDontAsk.TabIndex = 3;
			this.buttonDontAsk.Text = "Don\'t ask me again";
			this.buttonDontAsk.Click += new System.EventHandler(this.buttonDontAsk_Click);
			// 
			// buttonViewRecord
			// 
			this.buttonViewRecord.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonViewRecord.Location = new System.Drawing.Point(14, 239);
			this.buttonViewRecord.Name = "buttonViewRecord";
			this.buttonViewRecord.Size = new System.Drawing.Size(208, 31);
			this.buttonViewRecord.TabIndex = 2;
			this.buttonViewRecord.Text = "View Cow\'s Record";
			this.buttonViewRecord.Click += new System.EventHandler(this.buttonViewRecord_Click);
			// 
			// buttonReassignPen
			// 
			this.buttonReassignPen.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonReassignPen.Location = new System.Drawing.Point(14, 111);
			this.buttonReassignPen.Name = "buttonReassignPen";
			this.buttonReassignPen.Size = new System.Drawing.Size(208, 31);
			this.buttonReassignPen.TabIndex = 1;
			this.buttonReassignPen.Text = "Reassign DC305 Pen";
			this.buttonReassignPen.Click += new System.EventHandler(this.buttonReassignPen_Click);
			// 
			// buttonDontAskExpert
			// 
			this.buttonDontAskExpert.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonDontAskExpert.Location = new System.Drawing.Point(14, 207);
			this.buttonDontAskExpert.Name = "buttonDontAskExpert";
			this.buttonDontAskExpert.Size = new System.Drawing.Size(208, 31);
			this.buttonDontAskExpert.TabIndex = 0;
			this.buttonDontAskExpert.Text = "Expert, assign all to current pen";
			this.buttonDontAskExpert.Click += new System.EventHandler(this.buttonDontAskExpert_Click);
			// 
			// ValidatePenDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.buttonDontAskExpert);
			this.Controls.Add(this.buttonReassignPen);
			this.Controls.Add(this.buttonViewRecord);
			this.Controls.Add(this.buttonDontAsk);
			this.Controls.Add(this.buttonNewPen);
			this.Controls.Add(this.buttonChangeDC305);
			this.Controls.Add(this.buttonLeaveDc305);
			this.Controls.Add(this.label1);
			this.MinimizeBox = false;
			this.Name = "ValidatePenDialog";
			this.Text = "Pen Dialog";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Logs the current pen with move flag false, as a sighting that leaves the record pen
		/// alone.
		/// </summary>
		private void buttonLeaveDc305_Click(object sender, System.EventArgs e)
		{
			object[] tags = new object[] {intId,
											  System.DateTime.Now,
											  herd.currentPen,
											  false, 
											    "PenRecord"};
			Prevayler.Transaction.persistAsXml(headers, tags);
			Close();
		}

		/// <summary>
		/// Same entry as keeping the pen, but with move flag true to mark a move.
		/// </summary>
		private void buttonChangeDC305_Click(object sender, System.EventArgs e)
		{
			object[] tags = new object[5] {intId,
											    System.DateTime.Now,
											    herd.currentPen,
											    true,
											    "PenRecord"};
			Prevayler.Transaction.persistAsXml(headers, tags);	
			Close();
		}

		/// <summary>
		/// Adopts the cow's record pen as the herd's current pen and logs nothing.
		/// </summary>
		private void buttonNewPen_Click(object sender, System.EventArgs e)
		{
			herd.currentPen = cowCard.assignedPen;
			Close();
		}

		// Don't ask user again -- goes to ignore mode.
		private void buttonDontAsk_Click(object sender, System.EventArgs e)
		{
			validationMode = ValidationMode.DontAsk;
			Close();
		}
		private void buttonViewRecord_Click(object sender, System.EventArgs e)
		{
			try 
			{
				// Errors are shown in a message box, and this dialog stays open.
				ViewCowForm vcf = new ViewCowForm();
				vcf.setCow(cowCard.cowRecord, cowCard.cowRecord.overhead.entryEventsList);
				vcf.ShowDialog();
				vcf.Dispose();
			} 
			catch (Exception ex) 
			{
				Translation.MsgBox.Show(ex.Message, "Exception");
			}
		} // buttonViewRecord_Click

		private void buttonReassignPen_Click(object sender, System.EventArgs e)
		{
			// On cancel, nothing is logged and this dialog stays open.
			penListForm.ShowDialog();			
			if (penListForm.canceled) 
				return;

			object[] tags = new object[5] {intId,
											    System.DateTime.Now,
											    penListForm.getPen(),
											    true,
											    "PenRecord"};

			Prevayler.Transaction.persistAsXml(headers, tags);	
			Close();
		} // buttonReassignPen_Click

		/// <summary>
		/// Later validate calls then log and return true on their own while a current pen is set.
		/// </summary>
		private void buttonDontAskExpert_Click(object sender, System.EventArgs e)
		{
			validationMode = ValidationMode.Expert;
			Close();
		} // buttonDontAskExpert_Click
	} // ValidatePenDialog
}
