/*
 * Dialog that lists either the expert or the add commands of an Overhead object, optionally with a
 * title beside each, and lets the user pick one. A caller fills it with setExpertCommands or
 * setAddCommands and then shows it. After it closes, canceled tells whether OK was pressed, and
 * getCommand returns the chosen command, looked up by the selected row's index in the remembered
 * list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Franson.BlueTools;
using CowCardAxim;

namespace CowCardAxim
{

	/// <summary>
	/// Summary description for ExpertBatchCommandList.
	/// </summary>
	public class ExpertBatchCommandList : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.ListView listViewCommands;
		private System.Windows.Forms.ColumnHeader CommandAbbrv;
		private System.Windows.Forms.ColumnHeader Title;
		/// <summary>
		/// Set by setExpertCommands or setAddCommands. getCommand indexes it by selected row, so it
		/// must line up row for row with what UpdateListViewCommands displayed.
		/// </summary>
		private ArrayList commands = null;
		private void InitializeComponent()
		{
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelTitle = new System.Windows.Forms.Label();
			this.listViewCommands = new System.Windows.Forms.ListView();
			this.CommandAbbrv = new System.Windows.Forms.ColumnHeader();
			this.Title = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonOK.Location = new System.Drawing.Point(131, 272);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(72, 20);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonCancel.Location = new System.Drawing.Point(38, 272);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(72, 20);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// labelTitle
			// 
			this.labelTitle.ForeColor = System.Drawing.Color.Yellow;
			this.labelTitle.Location = new System.Drawing.Point(0, 0);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(240, 15);
			this.labelTitle.Text = "Please Select Expert Command";
			this.labelTitle.TextAlign = ContentAlignment.TopCenter;
			// 
			// listViewCommands
			// 
			this.listViewCommands.Columns.Add(this.CommandAbbrv);
			this.listViewCommands.Columns.Add(this.Title);
			this.listViewCommands.Font = new Font("Arial", 8F, FontStyle.Regular);
			this.listViewCommands.FullRowSelect = true;
			this.listViewCommands.HeaderStyle = ColumnHeaderStyle.None;
			this.listViewCommands.Location = new Point(3, 19);
			this.listViewCommands.Name = "listViewCommands";
			this.listViewCommands.Size = new Size(234, 248);
			this.listViewCommands.TabIndex = 1;
			this.listViewCommands.View = View.Details;
			// 
			// CommandAbbrv
			// 
			this.CommandAbbrv.Text = "Command";
			this.CommandAbbrv.Width = 65;
			// 
			// Title
			// 
			this.Title.Text = "Title";
			this.Title.Width = 166;
			// 
			// ExpertBatchCommandList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Controls.Add(this.listViewCommands);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Name = "ExpertBatchCommandList";
			this.Text = "Available Commands";
			this.ResumeLayout(false);
		} //InitializeComponent

		/// <summary>
		/// Starts true so that closing the form any way other than a successful OK reads as
		/// canceled.
		/// </summary>
		public bool canceled = true;

		public ExpertBatchCommandList()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		} //Constructor

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		} //Dispose

		public void setExpertCommands(Overhead overhead)
		{
			// When a title list exists, the first column shows it, yet getCommand still returns
			// the expertList entry at the same index.
			if (overhead.expertTitleList != null)
				UpdateListViewCommands(overhead.expertTitleList, overhead.expertTitlesTitlesList);
			else
				UpdateListViewCommands(overhead.expertList, null);
			labelTitle.Text = "Please Select Expert Command";
			commands = overhead.expertList;
		} //setExpertCommands

		public void setAddCommands(Overhead overhead)
		{
			if (overhead.addTitleList != null)
				UpdateListViewCommands(overhead.addTitleList, overhead.addTitleTitleList);
			else
				UpdateListViewCommands(overhead.addList, null);
			labelTitle.Text = "Please Select Add Command";
			commands = overhead.addList;
		} //setAddCommands

		private void UpdateListViewCommands(ArrayList commands, ArrayList titles)
		{
			listViewCommands.Items.Clear();
			for (int i = 0; i < commands.Count; i++)
			{
				String[] items = new String[2];
				items[0] = commands[i].ToString();
				// A title that is just "-" after trimming is shown blank. titles must have at
				// least as many entries as commands.
				if (titles == null)
					items[1] = "";
				else
					items[1] = titles[i].ToString().Trim() == "-" ? "" : titles[i].ToString();
				listViewCommands.Items.Add(new ListViewItem(items));
			} //for
			if (listViewCommands.Items.Count > 0)
			{
				// Preselecting the first row lets OK succeed without the user touching the list.
				listViewCommands.Items[0].Selected = true;
				listViewCommands.Refresh();
			}
		} //UpdateListViewCommands

		private ArrayList ConcatenateExpertCommandTitles(ArrayList expertCommandAbbreviations, ArrayList expertCommandTitles)
		{
			if (expertCommandTitles == null)
				return expertCommandAbbreviations;
			ArrayList expertCommandsAndTitles = new ArrayList();
			for (int i = 0; i < expertCommandAbbreviations.Count; i++)
			{
				String title = ((String)expertCommandTitles[i]).Trim();
				String commandAbbrv = ((String)expertCommandAbbreviations[i]).Trim();
				if (title == "-")
					expertCommandsAndTitles.Add(commandAbbrv);
				else 
				{
					// Pads the abbreviation to ten characters so titles line up, e.g. "AB" gets 8
					// spaces. Abbreviations must be at most ten characters, since a negative count
					// is rejected by the String constructor.
					expertCommandsAndTitles.Add(commandAbbrv + new String(' ', 10 - commandAbbrv.Length) + title); 
				} //else
			} //for 
			return expertCommandsAndTitles;
		} //ConcatenateExpertCommandTitles

		public String getCommand()
		{
			// Returns an empty string when the list is empty or nothing is selected.
			if ((listViewCommands.Items.Count == 0) || (listViewCommands.SelectedIndices.Count == 0))
				return "";
			return (String)commands[listViewCommands.SelectedIndices[0]];
		} //getCommand

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			canceled = true;
			this.Close();
		} //buttonCancel_Click

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// With no row selected the dialog stays open and canceled keeps its value.
			if (listViewCommands.SelectedIndices.Count == 0)
				return;
			canceled = false;
			this.Close();
		} //buttonOK_Click

	} //ExpertBatchCommandList
} //CowCardAxim
