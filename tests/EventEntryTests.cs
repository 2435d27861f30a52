/*
 * These tests drive a real MainForm through CardRun: each one queues scripted steps for the
 * dialogs a menu item will open, then clicks the item, and CardRun's timer runs the steps against
 * each modal form in order. Enter fills EntryForm for the current cow and is reused across cases.
 * Results are read back from the stored VetEvent transactions, the pending list, the open command
 * list and the chosen herd.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using CowCardAxim;
using Xunit;

/// <summary>
/// Entering an event for the current cow (MainForm's Enter Event), its place in Pending
/// Updates and Zap, the vet check of a command list cow, and the herd chooser.
/// </summary>
public class EventEntryTests
{
	/// <summary>Picks the event, protocol (null: none offered), remark and technician and stores.</summary>
	static void Enter(CardRun run, string evt, string protocol, string remark, string tech)
	{
		// Queued before the menu click because the click blocks inside the modal EntryForm; the
		// step runs once that form is the top modal dialog.
		run.Step<EntryForm>(f => {
			ComboBox events = (ComboBox)Ui.Get(f, "comboBoxEvent");
			// Compares trimmed item text so padding in the displayed item does not matter; if
			// several match, the last one stays selected.
			foreach (object o in events.Items)
				if (o.ToString().Trim() == evt) events.SelectedItem = o;
			ComboBox protocols = (ComboBox)Ui.Get(f, "comboBoxProtocol");
			// A null protocol asserts that the protocol box is hidden.
			Assert.Equal(protocol != null, protocols.Visible);
			if (protocol != null)
			{
				// The expected string is every offered item joined by commas, so "PGF" means
				// exactly one protocol was offered, and index 0 then picks it.
				Assert.Equal(protocol, string.Join(",", new ArrayList(protocols.Items).ToArray()));
				protocols.SelectedIndex = 0;
			}
			((TextBox)Ui.Get(f, "textBoxRemark")).Text = remark;
			((ComboBox)Ui.Get(f, "comboBoxTech")).SelectedItem = tech;
			CardRun.Look(f);
			CardRun.Click(f, "buttonStore");
		});
		run.Menu("menuItemEvent");
	}

	/// <summary>
	/// Picks cow, event code, both remarks and technician in a fixed order so a whole stored event
	/// can be compared at once.
	/// </summary>
	static object[] Fields(Hashtable ev)
	{
		return new object[] {ev["CowId"], ev["selectedEvt"], ev["remark"], ev["remark2"], ev["evtTech"]};
	}

	[Fact]
	public void EventByIdTakesAProtocolForHerLactation()
	{
		using (CardRun run = new CardRun())
		{
			run.Cow("101");
			Enter(run, "BRED", "PGF", "LF", "7 Jones");
			// Event 5 is BRED in the fixture's event list, the chosen protocol lands in remark2,
			// and only the leading "7" of the technician entry is stored.
			Assert.Equal(new object[] {101, 5, "LF", "PGF", "7"}, Fields(run.Last("VetEvent")));
		}
	}

	[Fact]
	public void EventByScanOffersNoProtocolMeantForHeifers()
	{
		using (CardRun run = new CardRun())
		{
			// Queued before Open so the cow card the window shows at start is closed; otherwise
			// the step would be left over and the next Menu check would fail.
			run.Step<ViewCowForm>(f => f.Close());
			run.Open();
			// This EID belongs to cow 108 in the fixture herd, so the scan makes her current.
			run.form.cowCard.processEid(982000000000108);
			Assert.Equal("108", run.form.cowCard.cowRecord.id);
			Enter(run, "VETCK", null, "CHK", "9 Dr Vet");
			// Cow 108 has lactation 2, so the heifers-only HVAC protocol is not offered and
			// remark2 holds "_".
			Assert.Equal(new object[] {108, 8, "CHK", "_", "9"}, Fields(run.Last("VetEvent")));
		}
	}

	[Fact]
	public void TheEventShowsInPendingUpdatesAndIsZapped()
	{
		using (CardRun run = new CardRun())
		{
			run.Cow("105");
			// Cow 105 is the heifer, so the VETCK protocol HVAC, which CardRun marks heifers only,
			// is offered.
			Enter(run, "VETCK", "HVAC", "CHK", "9 Dr Vet");
			string[] pending = null;
			run.Step<PendingUpdatesForm>(f => { pending = new ArrayList(((ListBox)Ui.Get(f, "listBox1")).Items).ToArray(typeof(string)) as string[]; CardRun.Look(f); f.Close(); });
			run.Menu("menuItemPending");
			Assert.Equal(new string[] {"00:00 105 12/01/26 VETCK   CHK"}, pending);
			// Checking the only queued transaction and accepting removes it, so none are left.
			run.Step<NewTransactionForm>(f => {
				((ListView)Ui.Get(f, "listView1")).Items[0].Checked = true;
				CardRun.Click(f, "buttonAccept");
			});
			run.Menu("menuItemZap");
			Assert.Empty(run.Transactions());
		}
	}

	[Fact]
	public void AnEventForACowOfTheOpenCommandListMarksHerDone()
	{
		using (CardRun run = new CardRun())
		{
			// Opening HEAT.WRK makes it the list EntryForm marks cows in.
			run.Step<CommandsForm>(f => { CardRun.Row(f, "HEAT.WRK"); CardRun.Call(f, "buttonOpen_Click"); });
			run.Menu("menuItemCommands");
			run.Cow("102");
			Enter(run, "VETCK", null, "OK", "9 Dr Vet");
			string list = Path.Combine(run.lists, "HEAT.WRK");
			Assert.Equal(1, WorklistUtils.GetWorklistInfo(list).DoneCows);
			ListCow cow = EntryForm.todoList.getListCow(102);
			Assert.True(cow.Done);
			// The list cow's state keeps the event code and remark just entered.
			Assert.Equal(new object[] {8, "OK"}, (object[])cow.state);

			// once deleted the list is no longer open: the next event of one of its cows leaves it alone
			run.Step<CommandsForm>(f => { CardRun.Row(f, "HEAT.WRK"); CardRun.Call(f, "buttonDelete_Click"); CardRun.Call(f, "buttonCancel_Click"); });
			run.Menu("menuItemCommands");
			run.Cow("101");
			Enter(run, "VETCK", null, "OK", "9 Dr Vet");
			Assert.Null(EntryForm.todoList);
			Assert.False(File.Exists(list));
		}
	}

	[Fact]
	public void TheHerdIsChosenAtStartAndChangedWithSelectHerd()
	{
		// The extra herd H2 makes a herd chooser appear at start, so its step is queued before
		// Open.
		using (CardRun run = new CardRun("H2"))
		{
			run.Step<HerdSelectorForm>(f => Choose(f, "H2"));
			run.Open();
			Assert.Equal("H2", run.form.cowCard.herd.overhead.herdId);
			run.Step<HerdSelectorForm>(f => Choose(f, "H1"));
			run.Menu("menuItemSelectHerd");
			Assert.Equal("H1", run.form.cowCard.herd.overhead.herdId);
			Assert.Same(run.form.cowCard.herd, Services.herd);
		}
	}

	/// <summary>
	/// Makes the row whose Herdcode matches current; with no match the grid's current row is left
	/// as it was.
	/// </summary>
	static void Choose(HerdSelectorForm f, string herdId)
	{
		DataGrid grid = (DataGrid)Ui.Get(f, "dataGridHerds");
		HerdGridModel herds = (HerdGridModel)grid.DataSource;
		for (int i = 0; i < herds.Count; i++)
			if (((HerdSelectorItem)herds[i]).Herdcode == herdId) grid.CurrentRowIndex = i;
		CardRun.Look(f);
		CardRun.Click(f, "buttonOK");
	}
}
