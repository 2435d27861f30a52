/*
 * Each test here starts an events, batch or list form from MainForm's menu and checks what was
 * stored, written to batch files or shown in message boxes. CardRun builds a temp data folder with
 * herd H1 and a command list, points the app at it through environment variables, and clears the
 * app's static state. A 50 ms UI-thread timer finds the topmost visible modal form, records and
 * answers message boxes, or runs the next queued step once its type and condition match. A test
 * must queue the steps before clicking the menu item, because the click only returns when the
 * dialogs close. Menu then asserts every step was used within the 20 s deadline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CowCardAxim;
using Xunit;

/// <summary>
/// The CowCard jobs of the events, batch and list forms, each started from MainForm's menu.
/// </summary>
public class EventsTests
{
	[Fact]
	public void AbortStoresTheAbortEventAfterRefusingADateBeforeConception()
	{
		using (CardRun run = new CardRun())
		{
			run.Cow("103");
			// Cow 103 conceived 160 days before T, so 170 days ago precedes conception and is
			// refused; the auto-answered message box is what Seen checks later.
			run.Step<AbortForm>(f => CardRun.Click(f, "buttonDaysAgo"));
			run.Keypad("170");
			run.Step<AbortForm>(f => CardRun.Click(f, "buttonDaysAgo"));
			run.Keypad("10");
			// Repro code index 3 is expected to come back as remark2 "4".
			run.Step<AbortForm>(f => { ((ListBox)Ui.Get(f, "listBoxReproCode")).SelectedIndex = 3; CardRun.Look(f); CardRun.Click(f, "buttonStore"); });
			run.Menu("menuItemAbort");
			Assert.True(run.Seen("precedes the conception date"));
			Hashtable ev = run.Last("VetEvent");
			// The remark is the date string for T minus 10, built the same way by DaysAgo.
			Assert.Equal(new object[] {103, 6, CardRun.DaysAgo(10), "4"}, new object[] {ev["CowId"], ev["selectedEvt"], ev["remark"], ev["remark2"]});
		}
	}

	[Fact]
	public void DccFromAnEarlierBreedingIsStoredAsAPrevEvent()
	{
		using (CardRun run = new CardRun())
		{
			run.Cow("102");
			run.Step<PrevForm>(f => {
				// Invokes the form's private key handler with Enter, then cancels; cow 102 has no
				// breeding, and nothing is stored.
				f.GetType().GetMethod("PrevForm_KeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] {f, new KeyPressEventArgs('\r')});
				CardRun.Look(f);
				CardRun.Click(f, "buttonCancel");
			});
			run.Menu("menuItemPrev");
			Assert.Null(run.Last("VetEvent"));
			run.Cow("101");
			// Cow 101 was bred 40, 20 and 10 days before T; the expected remark is the 40-days-ago
			// date, stored as event 7, PREV.
			run.Step<PrevForm>(f => { ((ListBox)Ui.Get(f, "listBox1")).SelectedIndex = 1; CardRun.Look(f); CardRun.Click(f, "buttonStore"); });
			run.Menu("menuItemPrev");
			Hashtable ev = run.Last("VetEvent");
			Assert.Equal(new object[] {101, 7, CardRun.DaysAgo(40)}, new object[] {ev["CowId"], ev["selectedEvt"], ev["remark"]});
		}
	}

	[Fact]
	public void TwinsWithAKeptScannedCalfStoreTheCalvingAndTheNewCowShownAsPending()
	{
		using (CardRun run = new CardRun())
		{
			run.Cow("101");
			// Cancelling the calving form stores no event.
			run.Step<CalfForm>(f => CardRun.Click(f, "cancelButton"));
			run.Menu("menuItemCalf");
			Assert.Null(run.Last("VetEvent"));
			// Clicks in order: twins, first calf female, alive, sold; second calf male, alive,
			// added; then the ID button opens the keypad for the new calf.
			run.Step<CalfForm>(f => CardRun.Click(f, "radioButtonTwins", "radioButton1F", "radioButton1Alive", "radioButton1Sold",
				"radioButton2M", "radioButton2Alive", "radioButton2Add", "button2ID"));
			run.Keypad("5001");
			// Scanning an EID while CalfForm is open ties that EID to the added calf before
			// storing.
			run.Step<CalfForm>(f => { run.form.cowCard.processEid(982000000005001); CardRun.Look(f); CardRun.Click(f, "storeButton"); });
			run.Menu("menuItemCalf");
			Hashtable ev = run.Last("VetEvent");
			// Event 3 is FRESH in the fixture's event list.
			Assert.Equal(3, ev["selectedEvt"]);
			Assert.Contains("CALF2=5001", (string)ev["remark3"]);
			Hashtable calf = run.Last("NewCow");
			Assert.Equal(new object[] {"5001", "982000000005001"}, new object[] {calf["id"], calf["eid"]});
			Assert.Equal("5001", run.form.cowCard.herd.getIdFromEid("982000000005001"));
			string[] pending = null;
			run.Step<PendingUpdatesForm>(f => { pending = ((ListBox)Ui.Get(f, "listBox1")).Items.Cast<string>().ToArray(); CardRun.Look(f); f.Close(); });
			run.Menu("menuItemPending");
			Assert.Equal(new string[] {"00:00 101 12/01/26 FRESH   _", "5001 NewCow 982000000005001"}, pending);
		}
	}

	[Fact]
	public void BatchServicesAndHeatsAreWrittenAndAListKeepsOutOtherCows()
	{
		using (CardRun run = new CardRun())
		{
			// Overwrites HEAT.WRK to hold 101, 102 and cow 999, which is not in the herd.
			run.List("HEAT.WRK", "Heat check", 101, 102, 999);
			run.Step<BatchBredEventsForm>(f => CardRun.Click(f, "buttonId"));
			run.Keypad("101");
			run.Step<BatchBredEventsForm>(f => CardRun.Click(f, "buttonSire"));
			run.Step<InitSireIDForm>(f => { ((TextBox)Ui.Get(f, "textBoxSire")).Text = "7HO500"; CardRun.Click(f, "buttonOK"); });
			run.Step<BatchBredEventsForm>(f => { ((ComboBox)Ui.Get(f, "techCombobox")).SelectedIndex = 0; CardRun.Click(f, "buttonStore", "buttonId"); });
			run.Keypad("102");
			run.Step<BatchBredEventsForm>(f => CardRun.Click(f, "buttonSire"));
			run.Step<InitSireIDForm>(f => CardRun.Click(f, "buttonHeat"));
			run.Step<BatchBredEventsForm>(f => CardRun.Click(f, "buttonStore", "buttonId"));
			run.Keypad("101");
			// While answerNo is set, message boxes raised by this ID entry are answered No.
			run.Step<BatchBredEventsForm>(f => { run.answerNo = true; CardRun.Click(f, "buttonId"); });
			run.Keypad("999");
			bool storeOn = true;
			// Resets answers to Yes, then picks list index 1 so later IDs are checked against a
			// command list.
			run.Step<BatchBredEventsForm>(f => { run.answerNo = false; CardRun.Click(f, "buttonStore"); ((ComboBox)Ui.Get(f, "comboBoxLists")).SelectedIndex = 1; CardRun.Click(f, "buttonId"); });
			run.Keypad("101");
			run.Step<BatchBredEventsForm>(f => CardRun.Click(f, "buttonId"));
			run.Keypad("105");
			run.Step<BatchBredEventsForm>(f => {
				// Captures Store's state for cow 105, who is not on the list; the test expects it
				// disabled.
				storeOn = ((Button)Ui.Get(f, "buttonStore")).Enabled;
				((ComboBox)Ui.Get(f, "bredCodeCombobox")).SelectedIndex = 1;
				((ComboBox)Ui.Get(f, "bredCodeCombobox")).SelectedIndex = 0;
				CardRun.Click(f, "buttonStore", "buttonId");
			});
			run.Keypad("101");
			run.Step<BatchBredEventsForm>(f => CardRun.Click(f, "buttonStore", "buttonId"));
			run.Keypad("999");
			run.Step<BatchBredEventsForm>(f => { CardRun.Look(f); CardRun.Click(f, "buttonStore", "buttonExit"); });
			run.Menu("menuItemBatchBred");
			string[] lines = run.BatchLines();
			Assert.False(storeOn);
			Assert.Equal(4, lines.Length);
			// The first line is the service of 101 with the sire typed into InitSireIDForm, the
			// second the heat of 102.
			Assert.Matches("^ENTER #19=5 #18=12/1/2026 #25=\"7HO500\" #89=7 #12=\\d{8} #13=[0-9:]{8} #14=\"T\" FOR #1=101$", lines[0]);
			Assert.Matches("^ENTER #19=4 #18=12/1/2026 #21=\"7\" #89=7 .* FOR #1=102$", lines[1]);
			Assert.EndsWith("FOR #1=101", lines[2]);
			Assert.EndsWith("FOR #1=999", lines[3]);
		}
	}

	[Fact]
	public void ReviewEditsABatchFileAndKeepsTheOriginal()
	{
		using (CardRun run = new CardRun())
		{
			run.Step<BatchBredEventsForm>(f => CardRun.Click(f, "buttonReview"));
			// This OpenFileDialog is the app's own form, not the Windows Forms one.
			run.Step<CowCardAxim.OpenFileDialog>(f => { ((ListBox)Ui.Get(f, "listBoxFiles")).SelectedIndex = 0; CardRun.Click(f, "buttonOpen"); });
			run.Step<EditListForm>(f => {
				ListBox lines = (ListBox)Ui.Get(f, "listBoxLines");
				lines.SelectedIndex = 1;
				CardRun.Click(f, "buttonDelete");
				lines.SelectedIndex = 0;
				((TextBox)Ui.Get(f, "textBoxLine")).Text = "ENTER #19=4 FOR #1=102";
				CardRun.Click(f, "buttonChange");
				CardRun.Look(f);
				CardRun.Click(f, "buttonOK");
			});
			run.Step<BatchBredEventsForm>(f => CardRun.Click(f, "buttonExit"));
			string batch = Path.Combine(run.data, "H1", "Batch");
			Directory.CreateDirectory(batch);
			// Written before the menu click, so the file is there when Review lists the batch
			// folder.
			File.WriteAllLines(Path.Combine(batch, "11-30-26.TXT"), new string[] {"ENTER #19=4 FOR #1=101", "ENTER #19=4 FOR #1=103", "ENTER #19=4 FOR #1=104"});
			run.Menu("menuItemBatchBred");
			Assert.Equal(new string[] {"ENTER #19=4 FOR #1=102", "ENTER #19=4 FOR #1=104"}, File.ReadAllLines(Path.Combine(batch, "11-30-26.TXT")));
			// Exactly one backup file holds the unedited original.
			Assert.Single(Directory.GetFiles(batch, "*.BAK"));
		}
	}

	[Fact]
	public void CommandListsLoadPastABadFileAndArePostedAndDeleted()
	{
		using (CardRun run = new CardRun())
		{
			// A file that does not parse as a list must not stop the others loading.
			File.WriteAllText(Path.Combine(run.lists, "BAD.WRK"), "not a list");
			run.List("VET.WRK", "Vet check", 103);
			run.Step<CommandsForm>(f => {
				CardRun.Look(f);
				CardRun.Row(f, "VET.WRK");
				CardRun.Call(f, "buttonPost_Click");
				CardRun.Row(f, "HEAT.WRK");
				CardRun.Call(f, "buttonDelete_Click");
				CardRun.Call(f, "buttonCancel_Click");
			}, f => {
				// Holds the step back until every other file has finished loading.
				foreach (CommandFile cf in (ArrayList)Ui.Get(f, "commandFiles"))
					if (cf.fileName != "BAD.WRK" && cf.Progress == "loading...") return false;
				return true;
			});
			run.Menu("menuItemCommands");
			Assert.True(run.Seen("post the command list") && run.Seen("delete the command list"));
			// Posting turned VET.WRK into VET.PST and HEAT.WRK was deleted; the bad file stays.
			Assert.Equal(new string[] {"BAD.WRK", "VET.PST"}, Directory.GetFiles(run.lists).Select(Path.GetFileName).OrderBy(n => n));
		}
	}

	[Fact]
	public void ExpertCommandAsksAgainForAnInvalidValueAndWritesTheBatchLine()
	{
		using (CardRun run = new CardRun())
		{
			run.Step<ExpertBatchCommandList>(f => {
				ListView lv = (ListView)Ui.Get(f, "listViewCommands");
				// Moves the selection from the first command to the second, VET.
				lv.Items[0].Selected = false;
				lv.Items[1].Selected = true;
				CardRun.Look(f);
				CardRun.Click(f, "buttonOK");
			});
			// 300 is rejected with a message and the keypad is shown again for the next step.
			run.Step<InitBatchItemForm>(f => { ((TextBox)Ui.Get(f, "textBoxKeypadID")).Text = "300"; CardRun.Look(f); Ui.Press(f, "Ent"); });
			run.Step<InitBatchItemForm>(f => { ((TextBox)Ui.Get(f, "textBoxKeypadID")).Text = "2;3;8"; Ui.Press(f, "Ent"); });
			run.Menu("menuItemExpert");
			Assert.True(run.Seen("Invalid value: 300"));
			Assert.Equal(new string[] {"VET 2;3;8"}, run.BatchLines());
			run.form.cowCard.herd.overhead.addTitleList = null;                 // add commands without titles
			string add = null;
			run.Step<ExpertBatchCommandList>(f => { add = ((ListView)Ui.Get(f, "listViewCommands")).Items[0].Text; CardRun.Click(f, "buttonCancel"); });
			run.Menu("menuItemAdd");
			// With no titles the list shows the raw add command.
			Assert.Equal("ADD", add);
		}
	}

	[Fact]
	public void ZappingANewCowForgetsHerEidAndKeepsTheOtherTransactionsInOrder()
	{
		using (CardRun run = new CardRun())
		{
			run.Open();
			Herd herd = run.form.cowCard.herd;
			// Queues events for 101, then new cow 5001, then 102, in that order.
			Prevayler.Transaction.persistAsXml(new VetEvent("101", "A", "", "", 8, ""));
			herd.addEid("982000000005001", "5001");
			Prevayler.Transaction.persistAsXml(new string[] {"id", "eid", "ObjectType"}, new object[] {"5001", "982000000005001", "NewCow"});
			Prevayler.Transaction.persistAsXml(new VetEvent("102", "B", "", "", 8, ""));
			List<string> rows = new List<string>();
			run.Step<NewTransactionForm>(f => {
				foreach (ListViewItem lvi in ((ListView)Ui.Get(f, "listView1")).Items)
				{
					rows.Add(lvi.SubItems[0].Text + " " + lvi.SubItems[1].Text);
					lvi.Checked = lvi.SubItems[0].Text == "5001";
				}
				CardRun.Look(f);
				CardRun.Click(f, "buttonAccept");
			});
			run.Menu("menuItemZap");
			// The zap form lists newest first; only the 5001 row is checked, so only it is
			// removed.
			Assert.Equal(new string[] {"102 VETCK B", "5001 982000000005001", "101 VETCK A"}, rows.ToArray());
			// Zapping the new cow also removes her EID from the herd.
			Assert.Null(herd.getIdFromEid("982000000005001"));
			Assert.Equal(new object[] {101, 102}, run.Transactions().ConvertAll(t => t["CowId"]).ToArray());
		}
	}
}

/// <summary>
/// A CowCard window (new MainForm()) on a temp data folder holding herd H1 of HerdFixture (with
/// protocol 3 as "HVAC", VETCK for heifers only) and the command list Lists\HEAT.WRK of cows 101
/// and 102, with Overhead.Today pinned to HerdFixture.T. A timer on the UI thread answers the
/// modal dialogs: message boxes are recorded as "caption|text" and answered Yes (No while
/// answerNo), other dialogs get the scripted steps in order. A step that never comes up fails
/// the test after 20 s.
/// </summary>
sealed class CardRun : IDisposable
{
	/// <summary>
	/// root is the temp folder, data the app's data folder, lists H1's command-list folder.
	/// </summary>
	public string root, data, lists;
	public MainForm form;
	public bool answerNo;
	List<string> seen = new List<string>();
	/// <summary>
	/// Each step pairs a match test on the top dialog with the action run on it, in queue order.
	/// </summary>
	Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> steps = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();
	Timer timer = new Timer();
	/// <summary>
	/// Set while a dequeued step waits to run, so the timer does not start a second one meanwhile.
	/// </summary>
	bool pending;
	DateTime deadline = DateTime.Now.AddSeconds(20);
	/// <summary>
	/// MessageBox's private dialog form type, used to tell message boxes from the app's dialogs.
	/// </summary>
	static Type boxType = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);

	/// <summary>
	/// Extra herd ids get a copy of H1's herd file and their own tables under that id.
	/// </summary>
	public CardRun(params string[] otherHerds)
	{
		root = HerdFixture.TempDir();
		data = Path.Combine(root, "CowCard");
		lists = Path.Combine(data, "H1", "Lists");
		Environment.SetEnvironmentVariable("COWCARD_DATA_DIR", data);
		Environment.SetEnvironmentVariable("STORAGE_CARD_DIR", Path.Combine(root, "card"));
		Environment.SetEnvironmentVariable("MY_DOCUMENTS_DIR", Path.Combine(root, "docs"));
		Environment.SetEnvironmentVariable("HERD_SERVER_PORT", "9");
		// Clears static state an earlier test may have left set.
		MainForm.instance = null;
		Services.herd = null;
		EntryForm.todoList = null;
		string hrd = HerdFixture.MakeHerd(data);
		foreach (string herdId in new string[] {"H1"}.Concat(otherHerds))
		{
			Hashtable tables = HerdFixture.Tables();
			// Rewrites protocol record 3 as HVAC for event 8 with flag 4, heifers only, unskipped.
			HerdFixture.Protocol((byte[])tables["protocolTable"], 32, 3, 8, 4, 3, "HVAC", false);
			tables["herdId"] = herdId;
			if (herdId != "H1") tables["dairyName"] = "Another Dairy";
			string xml = Path.Combine(data, herdId + ".XML");
			if (herdId != "H1") File.Copy(hrd, Path.ChangeExtension(xml, ".HRD"));
			// Deleted first so the appended envelope is the file's only content.
			File.Delete(xml);
			Prevayler.Transaction.xmlEnvelopeAppend(tables, xml);
		}
		Directory.CreateDirectory(lists);
		List("HEAT.WRK", "Heat check", 101, 102);
		timer.Interval = 50;
		timer.Tick += tick;
		timer.Start();
	}

	/// <summary>Opens the window (after the steps for any dialog its start shows are queued).</summary>
	public void Open()
	{
		// Calling Open twice leaves the first window in place.
		if (form != null) return;
		form = new MainForm();
		form.Show();
		// Today is pinned only after the window is built and shown.
		Overhead.Today = HerdFixture.T;
	}

	public void List(string name, string title, params object[] cows)
	{
		Hashtable top = new Hashtable();
		top["cows"] = new ArrayList(cows);
		top["title"] = title;
		Nwc.XmlRpc.ObjectSerializer.xmlEnvelopeSerialize(top, Path.Combine(lists, name));
	}

	/// <summary>Queues a step for the next dialog of type T (once when also holds).</summary>
	public void Step<T>(Action<T> action, Func<T, bool> when = null) where T : Form
	{
		// The step matches only a form of type T for which when, if given, returns true.
		steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T && (when == null || when((T)f)), f => action((T)f)));
	}

	/// <summary>Queues entering digits on the next keypad (InitNumberForm and its kin).</summary>
	public void Keypad(string digits)
	{
		// Each digit is pressed as its keypad button, then Ent.
		Step<InitNumberForm>(f => { foreach (char c in digits) Ui.Press(f, c.ToString()); Ui.Press(f, "Ent"); });
	}

	/// <summary>Clicks a menu item of the window; returns when its dialogs are closed and all steps were used.</summary>
	public void Menu(string item)
	{
		Open();
		((MenuItem)Ui.Get(form, item)).PerformClick();
		Application.DoEvents();
		// A step left over, or a deadline passed while dialogs hung, fails here.
		Assert.True(steps.Count == 0 && DateTime.Now < deadline, "dialog steps left: " + steps.Count);
		// Each Menu call gets a fresh 20 s.
		deadline = DateTime.Now.AddSeconds(20);
	}

	/// <summary>Makes a cow the current one with the Cow ID item and closes her card.</summary>
	public void Cow(string id)
	{
		Keypad(id);
		Step<ViewCowForm>(f => f.Close());
		Menu("menuItemCowId");
		Assert.Equal(id, form.cowCard.cowRecord.id);
	}

	/// <summary>
	/// The last matching form in OpenForms becomes top, taken as the innermost dialog.
	/// </summary>
	void tick(object sender, EventArgs e)
	{
		Form top = null;
		foreach (Form f in Application.OpenForms)
			if (f.Modal && f.Visible && f.IsHandleCreated) top = f;
		if (DateTime.Now > deadline)
		{
			// Past the deadline, dialogs are cancelled on every tick until none remain, so the
			// blocked menu click returns and the assertion in Menu fails.
			if (top != null) top.DialogResult = DialogResult.Cancel;
			return;
		}
		if (top == null || pending) return;
		if (boxType.IsInstanceOfType(top))
		{
			// Recorded as "caption|text", read from the box's private text field.
			lock (seen) seen.Add(top.Text + "|" + boxType.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(top));
			top.DialogResult = answerNo ? DialogResult.No : DialogResult.Yes;
		}
		else if (steps.Count > 0 && steps.Peek().Key(top))
		{
			Action<Form> action = steps.Dequeue().Value;
			pending = true;
			// Posted to the dialog's message queue so the step runs outside the timer handler;
			// pending clears as it starts.
			top.BeginInvoke((MethodInvoker)delegate { pending = false; action(top); });
		}
	}

	public bool Seen(string text)
	{
		// Matches any recorded box whose caption or text contains the given text.
		lock (seen) return seen.Exists(s => s.Contains(text));
	}

	/// <summary>Every queued transaction, oldest first.</summary>
	public List<Hashtable> Transactions()
	{
		List<Hashtable> all = new List<Hashtable>();
		foreach (string f in Prevayler.Transaction.getTransactions())
			foreach (Hashtable t in Prevayler.Transaction.dePersistXmlFile(f)) all.Add(t);
		return all;
	}

	public Hashtable Last(string objectType)
	{
		// The newest transaction of that type, or null when none exists.
		return Transactions().FindLast(t => objectType.Equals(t["ObjectType"]));
	}

	public string[] BatchLines()
	{
		List<string> lines = new List<string>();
		// Lines of every batch command file, concatenated.
		foreach (string f in Prevayler.Transaction.getBatchCommands()) lines.AddRange(File.ReadAllLines(f));
		return lines.ToArray();
	}

	/// <summary>Today's event remark for a date n days ago, as AbortForm and PrevForm write it.</summary>
	public static string DaysAgo(int n)
	{
		return Overhead.asDC305DateString(Overhead.dateForDays(HerdFixture.T), -n);
	}

	public static void Call(object o, string method)
	{
		// Calls a private event handler with a null sender and empty arguments.
		o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, new object[] {null, EventArgs.Empty});
	}

	/// <summary>Clicks a form's buttons or radio buttons by field name, in order.</summary>
	public static void Click(Form f, params string[] names)
	{
		foreach (string name in names)
		{
			object c = Ui.Get(f, name);
			// Uses reflection because buttons and radio buttons both have PerformClick but no
			// shared type with it.
			c.GetType().GetMethod("PerformClick").Invoke(c, null);
		}
	}

	/// <summary>Makes the row of the command list file current in CommandsForm.</summary>
	public static void Row(Form f, string fileName)
	{
		ArrayList files = (ArrayList)Ui.Get(f, "commandFiles");
		// Throws if no loaded command file has that name.
		int row = files.IndexOf(((IList)files).Cast<CommandFile>().First(cf => cf.fileName == fileName));
		((DataGrid)Ui.Get(f, "commandsGrid")).CurrentCell = new DataGridCell(row, 0);
	}

	/// <summary>With env SHOT_DIR set, a screenshot of the screen as it is now, named after the form.</summary>
	public static void Look(Form f)
	{
		// Repainted first so the shot shows the form's current state.
		f.Refresh();
		Ui.Shot(f.GetType().Name + "-" + DateTime.Now.Ticks);
	}

	public void Dispose()
	{
		// The timer is stopped before the window closes so no step runs during teardown.
		timer.Stop();
		timer.Dispose();
		if (form != null)
		{
			form.Close();
			form.Dispose();
		}
		MainForm.instance = null;
		EntryForm.todoList = null;
		// Deletion errors are ignored, for instance a file still held open.
		try { Directory.Delete(root, true); } catch (Exception) { }
	}
}
