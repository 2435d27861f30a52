/*
 * Holds a veterinary event choice type and a form for picking a cow from a table. VetChoice turns
 * an event code into text by indexing a shared description list and appends its remark.
 * PickCowForm fills its list box from a Hashtable through setList. The first selection the user
 * makes records that entry's id and closes the form, after which getId returns it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;



/// <summary>
/// A veterinary event choice shown as its description and remark.
/// </summary>
public class VetChoice
{
    /// <summary>
    /// Must hold an int, since getDescription casts it to index eventDescriptionList.
    /// </summary>
    public System.Object eventCode;
    public System.Object remark;
    public System.Collections.ArrayList eventDescriptionList;
    public string getDescription()
    {

        // For example, an eventCode of 2 returns the third entry of eventDescriptionList.
        return eventDescriptionList[(int)eventCode].ToString();


    }
    public VetChoice(System.Object eventCode, System.Object remark, System.Collections.ArrayList eventDescriptionList)
    {


        this.eventCode = eventCode;
        this.eventDescriptionList = eventDescriptionList;
        this.remark = remark;
        // A remark of "~" is stored as an empty string, so ToString then ends with a trailing
        // space.
        if (remark.Equals("~"))
        {
            this.remark = "";

        }


    }
    public override string ToString()
    {


        return this.getDescription() + ' ' + remark.ToString();

    }


}

namespace CowCardAxim
{

    /// <summary>
    /// Summary description for PickCowForm.
    /// </summary>
    public class PickCowForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ListBox listBox1;
        private String id;
        private System.Windows.Forms.MainMenu mainMenu1;

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.Location = new System.Drawing.Point(0, 0);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(240, 254);
            this.listBox1.TabIndex = 0;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // PickCowForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.ControlBox = false;
            this.Controls.Add(this.listBox1);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "PickCowForm";
            this.Text = "Pick Cow";

            this.ResumeLayout(false);

        }

        public PickCowForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public void setList(Hashtable cowList)
        {
            // Items appear in the Hashtable's own enumeration order, which is unsorted. Each key
            // and value reaches PickCow as text.
            System.Collections.IEnumerator tableEnumerator = cowList.Keys.GetEnumerator();
            while (tableEnumerator.MoveNext())
            {
                Object key = tableEnumerator.Current;
                Object value = cowList[key];
                PickCow pc = new PickCow(key.ToString(), value.ToString());
                listBox1.Items.Add(pc);

            }

        }

        public String getId()
        {
            // Null until an item has been selected.
            return id;
        }




        private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (listBox1.SelectedIndex != -1)
            {

                id = ((PickCow)listBox1.SelectedItem).id;
                // Choosing any item closes the form at once, so there is no separate confirm step.
                this.Close();
            }

        }
    }
}
