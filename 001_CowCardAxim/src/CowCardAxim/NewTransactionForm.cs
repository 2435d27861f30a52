/*
 * Lets the user mark pending new transactions for removal from the herd. setCowCard supplies the
 * herd and setList fills the list view, newest first, from Hashtable records. After the form
 * closes with accepted set, getList zaps each checked row and returns the unchecked records in
 * their original order. getList pairs rows with records by position, so it relies on setList
 * having added exactly one row per record.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
namespace CowCardAxim
{

	public class NewTransactionForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ColumnHeader columnId;
		private System.Windows.Forms.ColumnHeader columnData;
		private System.Windows.Forms.Button buttonAccept;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Label label1;
		public bool accepted;
		private CowCard cowCard;
		private ArrayList list;

		public NewTransactionForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnId = new System.Windows.Forms.ColumnHeader();
            this.columnData = new System.Windows.Forms.ColumnHeader();
            this.buttonAccept = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.Add(this.columnId);
            this.listView1.Columns.Add(this.columnData);
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new System.Drawing.Point(0, 32);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(238, 216);
            this.listView1.TabIndex = 3;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnId
            // 
            this.columnId.Text = "Id";
            this.columnId.Width = 54;
            // 
            // columnData
            // 
            this.columnData.Text = "TX Data";
            this.columnData.Width = 178;
            // 
            // buttonAccept
            // 
            this.buttonAccept.Location = new System.Drawing.Point(24, 256);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new System.Drawing.Size(72, 24);
            this.buttonAccept.TabIndex = 2;
            this.buttonAccept.Text = "OK";
            this.buttonAccept.Click += new System.EventHandler(this.buttonAccept_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(136, 256);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(72, 24);
            this.button2.TabIndex = 1;
            this.button2.Text = "Cancel";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(232, 32);
            this.label1.Text = "Checked transactions will be zapped!";
            // 
            // NewTransactionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(234, 285);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.listView1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewTransactionForm";
            this.Text = "Zap New Transactions";
            this.ResumeLayout(false);

        }
		#endregion
		/// <summary>
		/// setCowCard must be called first; otherwise the event description lookup fails and VetEvent
		/// rows show only the object type.
		/// </summary>
		public void setList(System.Collections.ArrayList inList)
		{
			list = inList;
			listView1.BeginUpdate();
			for (int i = list.Count - 1; i >= 0; i--)
			{
				String[] toAdd = new String[2];
				// A missing key or failed cast is swallowed, and the row is still added with the
				// columns filled so far; an unknown type shows only its ObjectType. Adding a row
				// for every record keeps the row count equal to list.Count.
				try
				{
					Hashtable ht = (Hashtable)list[i];
					toAdd[1] = ht["ObjectType"].ToString();
					if (ht["ObjectType"].ToString().Equals("NewCow"))
					{
						toAdd[0] = ht["id"].ToString();
						toAdd[1] = ht["eid"].ToString();
					}
					if (ht["ObjectType"].ToString().Equals("VetEvent"))
					{
						toAdd[0] = ht["CowId"].ToString();
						int evt = (int)ht["selectedEvt"];
						toAdd[1] = cowCard.herd.overhead.eventDescriptionList[evt] + " " + ht["remark"];
					}
					if (ht["ObjectType"].ToString().Equals("PenRecord"))
					{
                        toAdd[0] = ht["cowID"].ToString();
						int toPen = (int)ht["scanPen"];
						bool move = (bool)ht["moveFlag"];
                        toAdd[1] = "ScanPen= " + toPen + " Move= " + (move ? "true" : "false");
					}
				}
				catch (Exception)
				{}
				ListViewItem lvi = new ListViewItem(toAdd);
				listView1.Items.Add(lvi);
			}
			listView1.EndUpdate();
		}

		public System.Collections.ArrayList getList()
		{
			ArrayList kept = new ArrayList();
			// Row i shows list[Count-1-i], and inserting each kept record at the front restores
			// the original order. Example: records A,B,C show as C,B,A; with B checked, C and then
			// A are inserted at 0, giving A,C.
			for (int i = 0; i < list.Count; i++)
			{
				ListViewItem lvi = listView1.Items[i];
				String id = lvi.SubItems[0].Text;
				String Eid = lvi.SubItems[1].Text;
				if (lvi.Checked == true)
				{
					// Calling getList changes the herd: each checked row passes its two column
					// texts to zapCow, whatever the record type.
					cowCard.herd.zapCow(Eid,id);
				}
				else
				{
					kept.Insert(0, list[list.Count - 1 - i]);
				}
			}//end for
			return kept;
		}
		public void setCowCard(CowCard cowCard)
		{
			this.cowCard = cowCard;
		}
		private void buttonAccept_Click(object sender, System.EventArgs e)
		{
			accepted = true;
			this.Close();
		}//end buttonAccept_Click

		private void button2_Click(object sender, System.EventArgs e)
		{
			accepted = false;
			this.Close();
		}

	}
//end of NewTransactionForm
}
