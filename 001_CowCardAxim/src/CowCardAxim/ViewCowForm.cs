/*
 * Shows one cow's record on five tabs and reports whether the user accepted her. setCow fills
 * every tab from the cow and her herd's Overhead, clearing each list first so one form can be
 * reused for cow after cow. setButtonsText sets the two captions, and the caller reads
 * AcceptableCow once the form has closed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CowCardAxim
{
	/// <summary>
	/// A cow's card: her items, events, test days, weekly weights and the protocols of the events
	/// that can be entered for her lactation. The right button (hidden when its text is "")
	/// accepts the cow; the left one only closes.
	/// </summary>
	public class ViewCowForm : System.Windows.Forms.Form
	{
		private TabControl tabControl1;
		private ListBox listBoxItems;
		private ListBox listBoxEvents;
		private DataGrid dataGridTests;
		private DataGrid dataGridWeekly;
		private ListBox listBoxProtocols;
		private Button buttonLeft;
		private Button buttonRight;

		/// <summary>
		/// Set by the breeding screens before showing the cow.
		/// </summary>
		public bool ScreenCow;
		/// <summary>
		/// True only after the right button closed the form.
		/// </summary>
		public bool AcceptableCow;

		public ViewCowForm()
		{
			InitializeComponent();
		}

		public void setCow(CowRecord cow, ArrayList entryEventsList)
		{
			// Reset here so that, on a reused form, an earlier acceptance does not carry over to
			// this cow.
			AcceptableCow = false;
			Overhead overhead = cow.overhead;
			Text = Translation.Translator.XL2("Cow") + " " + cow.id;

			listBoxItems.Items.Clear();
			// Item numbers are 1-based but itemDefs is 0-based, so item #1 is itemDefs[0]; names
			// are padded to 8 so the values line up in the fixed-width font.
			for (int i = 1; i <= overhead.itemDefs.Length; i++)
				listBoxItems.Items.Add(overhead.itemDefs[i - 1].name.PadRight(8) + cow.getItemAsString(i));

			listBoxEvents.Items.Clear();
			foreach (Events.Event e in cow.getLazyEvents())
				listBoxEvents.Items.Add(e.DisplayDate + " " + description(overhead, e.code).PadRight(7) + " " + e.remark);

			// The fresh date is stored as a day number from 1980-01-01; for example, 366 gives
			// 1981-01-01.
			DateTime freshDate = Overhead.dateForDays(cow.getItemAsNumber(Overhead.NFDAT));
			dataGridTests.DataSource = new TestDays(overhead, cow.Bytes, freshDate, overhead.herdAverage);
			dataGridWeekly.DataSource = new WeeklyMilkWeights(overhead, cow.Bytes);

			listBoxProtocols.Items.Clear();
			int lact = cow.getItemAsNumber(Overhead.NLACT);
			// With no entry events or no protocol map the tab stays empty; each entry is unboxed
			// as an int event code.
			if (entryEventsList != null && overhead.protocolMap != null)
			{
				foreach (object evt in entryEventsList)
				{
					foreach (Protocols.Protocol p in overhead.protocolMap.getProtocolsForEvent((int) evt))
					{
						// Only protocols allowed for her current lactation number are listed.
						if (p.AllowedForLactation(lact))
							listBoxProtocols.Items.Add(description(overhead, (int) evt).PadRight(7) + " " + p.Description);
					}
				}
			}
			// Every fill starts on the first tab (Items).
			tabControl1.SelectedIndex = 0;
		}

		private static string description(Overhead overhead, int code)
		{
			// Falls back to the bare code when there is no description list or the code is out of
			// range; for example, code 57 with 40 descriptions shows "57".
			if (overhead.eventDescriptionList != null && code >= 0 && code < overhead.eventDescriptionList.Count)
				return overhead.eventDescriptionList[code].ToString();
			return code.ToString();
		}

		/// <summary>
		/// An empty right text hides the right button.
		/// </summary>
		public void setButtonsText(string left, string right)
		{
			buttonLeft.Text = Translation.Translator.XL2(left);
			buttonRight.Text = Translation.Translator.XL2(right);
			// The untranslated text decides visibility, so "" hides the button whatever the
			// translation.
			buttonRight.Visible = !right.Equals("");
		}

		private void buttonLeft_Click(object sender, EventArgs e)
		{
			AcceptableCow = false;
			Close();
		}

		private void buttonRight_Click(object sender, EventArgs e)
		{
			AcceptableCow = true;
			Close();
		}

		/// <summary>
		/// Tabs are appended in call order, so the page calls in InitializeComponent fix the tab
		/// order and index 0 is Items.
		/// </summary>
		private TabPage page(string text, Control control)
		{
			TabPage tp = new TabPage(Translation.Translator.XL2(text));
			control.Dock = DockStyle.Fill;
			tp.Controls.Add(control);
			tabControl1.TabPages.Add(tp);
			return tp;
		}

		private void InitializeComponent()
		{
			this.tabControl1 = new TabControl();
			this.listBoxItems = new ListBox();
			this.listBoxEvents = new ListBox();
			this.dataGridTests = new DataGrid();
			this.dataGridWeekly = new DataGrid();
			this.listBoxProtocols = new ListBox();
			this.buttonLeft = new Button();
			this.buttonRight = new Button();
			this.SuspendLayout();
			Font fixedFont = new Font("Courier New", 9F, FontStyle.Regular);
			this.listBoxItems.Font = fixedFont;
			this.listBoxEvents.Font = fixedFont;
			this.listBoxProtocols.Font = fixedFont;
			this.dataGridTests.RowHeadersVisible = false;
			this.dataGridTests.ReadOnly = true;
			this.dataGridWeekly.RowHeadersVisible = false;
			this.dataGridWeekly.ReadOnly = true;
			this.tabControl1.Location = new Point(0, 0);
			this.tabControl1.Size = new Size(240, 258);
			page("Items", this.listBoxItems);
			page("Events", this.listBoxEvents);
			page("Tests", this.dataGridTests);
			page("Weekly", this.dataGridWeekly);
			page("Protocols", this.listBoxProtocols);
			this.buttonLeft.Location = new Point(2, 262);
			this.buttonLeft.Size = new Size(116, 30);
			this.buttonLeft.Text = "Exit";
			this.buttonLeft.Click += new EventHandler(this.buttonLeft_Click);
			this.buttonRight.Location = new Point(122, 262);
			this.buttonRight.Size = new Size(116, 30);
			this.buttonRight.Visible = false;
			this.buttonRight.Click += new EventHandler(this.buttonRight_Click);
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.buttonLeft);
			this.Controls.Add(this.buttonRight);
			this.Name = "ViewCowForm";
			this.Text = "Cow Card";
			this.ResumeLayout(false);
		}
	}
}
