using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Franson.BlueTools;
using Nwc.XmlRpc;

namespace CowCardAxim
{
	/// <summary>
	/// Summary description for PendingUpdatesForm.
	/// </summary>
	public class PendingUpdatesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox listBox1;

		public PendingUpdatesForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			setList();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// Each queued transaction becomes one line: time, cow id, date, event description padded
		/// to 7 characters, and remark, shown in a fixed-width font so the columns line up.
		/// </summary>
		public void setList()
		{
			ArrayList items = new ArrayList();
			foreach (string file in Services.getTransactions())
				items.AddRange(Prevayler.Transaction.dePersistXmlFile(file));
			int n = items.Count;
			this.listBox1.Items.Clear ();
			for (int i = 0; i < n; i++) 
			{
				string s = null;
				try {
					Hashtable t = (Hashtable) items[i];
					// The casts assume the deserialized fields have these exact types; any
					// mismatch or missing key shows the exception message for that line instead of
					// dropping it.
					if ("PenRecord".Equals(t["ObjectType"])) {
						// a pen check (ValidatePenDialog) logs cowID, enteredTimestamp and scanPen
						DateTime entered = (DateTime) t["enteredTimestamp"];
						s = entered.ToString("HH:mm")+ ' ' + ((int) t["cowID"]).ToString("#####") + ' '  + entered.ToString("MM/dd/yy") + ' ' +
							Translation.Translator.XL2("PEN").PadRight(7) + ' ' + t["scanPen"];
					} else if ("NewCow".Equals(t["ObjectType"])) {
						// a new cow or kept calf logs only its id and eid
						s = t["id"] + " " + t["ObjectType"] + " " + t["eid"];
					} else {
					DateTime selectedDate = (DateTime) t["selectedDate"];
					int evt = (int) t["selectedEvt"];
					int cowId = (int) t["CowId"];
					s = selectedDate.ToString("HH:mm")+ ' ' + cowId.ToString("#####") + ' '  + selectedDate.ToString("MM/dd/yy") + ' ' +
						Services.herd.overhead.eventDescriptionList[evt].ToString().PadRight(7) + ' ' +t["remark"];
					}
				}
				catch (Exception e) {
					s = e.Message;
				}

				this.listBox1.Items.Add (s);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular);
            this.listBox1.Location = new System.Drawing.Point(0, 0);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(240, 170);
            this.listBox1.TabIndex = 0;
            // 
            // PendingUpdatesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.listBox1);
            this.Name = "PendingUpdatesForm";
            this.Text = "PendingUpdatesForm";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
