/*
 * Runs CowCard's menu jobs end to end. Each test makes a CowCardRun, which points the app's
 * folders at a temp folder and, on a 50 ms UI timer, answers modal dialogs from a queue of
 * handlers. A test queues Answer handlers in the order the dialogs will appear, clicks a menu
 * item, then checks the herd, the transactions on disk and the recorded messages. Some tests start
 * a loopback herd server and pass its port through HERD_SERVER_PORT; one feeds tags through a
 * pseudo-terminal mapped as COM8:. Assert.Empty on messages shows that no unexpected box or
 * unanswered dialog came up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CowCardAxim;
using Xunit;

/// <summary>
/// CowCard's start jobs, run from new MainForm() with its data folder in a temp folder and the
/// dialogs it opens answered in turn.
/// </summary>
public class CowCardStartTests
{
	[Fact]
	public void RefreshesTheHerdFromTheServerThenReopensItOffline()
	{
		using (CowCardRun run = new CowCardRun())
		{
			string serverData = Path.Combine(run.root, "server");
			HerdFixture.MakeServerData(serverData);
			run.StartServer(serverData);
			// the address's own port, not the default one
			Directory.CreateDirectory(run.data);
			// The address carries the server's real port; the variable is then set to 9, so the
			// connection works only through the port in the address.
			File.WriteAllText(Path.Combine(run.data, "Settings.txt"), "ServerAddress=127.0.0.1:" + Environment.GetEnvironmentVariable("HERD_SERVER_PORT"));
			Environment.SetEnvironmentVariable("HERD_SERVER_PORT", "9");
			run.Start();
			// No herd on disk yet, so the app starts without one.
			Assert.Null(run.form.cowCard.herd);

			run.Click("menuItemRefresh");
			Herd refreshed = run.form.cowCard.herd;
			Assert.Equal("H1", refreshed.overhead.herdId);
			Assert.Same(refreshed, Services.herd);
			Assert.Equal("101", refreshed.getCow("101").id);

			run.server.Stop();
			// With the server stopped, the restart must load the herd from the local copy the
			// refresh wrote.
			run.Restart();
			Herd reopened = run.form.cowCard.herd;
			Assert.NotSame(refreshed, reopened);
			Assert.Equal("H1", reopened.overhead.herdId);
			Assert.Same(reopened, Services.herd);
			Assert.Equal("108", reopened.getCow("108").id);

			// a list in use and not posted: the warning comes first, and Cancel keeps the herd
			string lists = Path.Combine(run.data, "H1", "Lists");
			Directory.CreateDirectory(lists);
			// The empty HEAT.WRK file is the list in use here.
			File.WriteAllText(Path.Combine(lists, "HEAT.WRK"), "");
			run.Answer<CommandsForm>(f => Ui.Press(f, "Cancel"));
			run.Click("menuItemRefresh");
			Assert.Same(reopened, run.form.cowCard.herd);
			// The warning comes from CommandsForm, not a message box, so none is recorded.
			Assert.Empty(run.messages);
		}
	}

	[Fact]
	public void TypedIdShowsHerCardOrSaysSheIsNotInTheHerd()
	{
		using (CowCardRun run = new CowCardRun())
		{
			run.StartWithHerd();
			List<string> items = null, protocols = null;
			int tests = 0, weekly = 0, events = 0;
			// Both answers are queued before the click; the card's lists are read while it is
			// still open.
			run.Answer<InitNumberForm>(f => Keypad(f, "106"));
			run.Answer<ViewCowForm>(f => {
				items = Get<ListBox>(f, "listBoxItems").Items.Cast<string>().ToList();
				protocols = Get<ListBox>(f, "listBoxProtocols").Items.Cast<string>().ToList();
				events = Get<ListBox>(f, "listBoxEvents").Items.Count;
				tests = ((IList)Get<DataGrid>(f, "dataGridTests").DataSource).Count;
				weekly = ((IList)Get<DataGrid>(f, "dataGridWeekly").DataSource).Count;
				Ui.Shot("cowcard-card");

				Ui.Press(f, "Exit");
			});
			run.Click("menuItemCowId");
			Assert.Equal("106", run.form.cowCard.cowRecord.id);
			Assert.Contains("PEN     1", items);
			Assert.Contains("LACT    1", items);
			Assert.Equal(3, tests);
			Assert.Equal(5, weekly);
			Assert.Equal(0, events);
			// lactation 1: the adults' protocol of BRED applies, the heifers' one does not
			Assert.Equal(new List<string> { "BRED    PGF" }, protocols);

			run.Answer<InitNumberForm>(f => Keypad(f, "999"));
			run.Click("menuItemCowId");
			// An unknown id leaves cowRecord null and shows one box, recorded as caption|text.
			Assert.Null(run.form.cowCard.cowRecord);
			Assert.Equal(new List<string> { "Cow|Cow not in herd: 999" }, run.messages);
		}
	}

	[Fact]
	public void IdOfOneCowAndTheEndOfAnothersTagLetsTheUserPick()
	{
		using (CowCardRun run = new CowCardRun())
		{
			string hrd = HerdFixture.MakeHerd(run.data);
			// cow 102 (second block) gets a tag ending in 101
			using (FileStream fs = new FileStream(hrd, FileMode.Open))
			{
				fs.Seek(1280 + 24, SeekOrigin.Begin);
				fs.Write(Overhead.encoding.GetBytes("982000000000101"), 0, 15);
			}
			// Start rather than StartWithHerd, so the edited herd file is kept.
			run.Start();
			int offered = 0;
			run.Answer<InitNumberForm>(f => Keypad(f, "101"));
			run.Answer<PickCowForm>(f => {
				ListBox list = Get<ListBox>(f, "listBox1");
				offered = list.Items.Count;
				foreach (PickCow pc in list.Items)
					if (pc.id == "102") list.SelectedItem = pc;
			});
			run.Answer<ViewCowForm>(f => Ui.Press(f, "Exit"));
			run.Click("menuItemCowId");
			// Typing 101 matches cow 101 by id and cow 102 by the end of her tag, so the picker
			// offers both.
			Assert.Equal(2, offered);
			Assert.Equal("102", run.form.cowCard.cowRecord.id);
		}
	}

	[Fact]
	public void PenCheckLogsPenRecordsInEveryMode()
	{
		using (CowCardRun run = new CowCardRun())
		{
			run.StartWithHerd();
			run.Click("menuItemPenCheck");
			run.Cow("101", "I'm in a new pen");			// pen 1 becomes the current pen; nothing logged
			Assert.Equal(1, run.form.cowCard.herd.currentPen);
			run.Cow("102");								// same pen: logged without asking
			run.Cow("104", "Assign DC305 Pen as 1");
			run.Cow("105", "Keep DC305 Pen as 3");
			run.Answer<InitNumberForm>(f => Keypad(f, "107"));
			run.Answer<ValidatePenDialog>(f => Ui.Press(f, "Reassign DC305 Pen"));
			run.Answer<PenListForm>(f => Get<ListBox>(f, "listBoxPens").SelectedIndex = 2);	// pens 1, 2, 3, 90
			run.Click("menuItemCowId");
			run.Cow("104", "Expert, assign all to current pen");
			run.Cow("105");								// expert: assigned without asking
			// The pen dialog lives on the main form; putting it back in Normal mode leaves expert
			// mode, so the next cow asks again.
			Get<ValidatePenDialog>(run.form, "penDialog").validationMode = ValidationMode.Normal;
			run.Cow("104", "Don't ask me again");
			run.Cow("107");								// don't ask: seen in the current pen
			// Records in order of entry as cow, pen, move flag; cow 101, which set the current
			// pen, has none.
			Assert.Equal("102 1 False|104 1 True|105 1 False|107 3 True|105 1 True|107 1 False",
				string.Join("|", run.PenRecords()));
			Assert.Empty(run.messages);
			// the card's copy holds each record once
			string[] mirror = Directory.GetFiles(Path.Combine(run.root, "Storage Card", "CowCard.BAK", "H1", "Transactions"));
			// The card copy must hold as many records as the transactions folder, each once.
			Assert.Equal(run.Transactions().Count, mirror.Sum(file => Prevayler.Transaction.dePersistXmlFile(file).Count));
		}
	}

	[Fact]
	public void PendingUpdatesListsThePenChecks()
	{
		using (CowCardRun run = new CowCardRun())
		{
			run.StartWithHerd();
			run.form.cowCard.herd.currentPen = 1;
			run.Click("menuItemPenCheck");
			run.Cow("101");
			run.Cow("108");
			ArrayList lines = null;
			run.Answer<PendingUpdatesForm>(f => {
				lines = new ArrayList(Get<ListBox>(f, "listBox1").Items);
				f.Close();
			});
			run.Click("menuItemPending");
			Assert.Equal(2, lines.Count);
			// Lines carry the real current date as MM/dd/yy, not the fixture day.
			string today = DateTime.Now.ToString("MM/dd/yy");
			Assert.EndsWith(" 101 " + today + " PEN     1", (string)lines[0]);
			Assert.EndsWith(" 108 " + today + " PEN     1", (string)lines[1]);
		}
	}

	[Fact]
	public void AboutShowsLicenceHerdAndDevice()
	{
		using (CowCardRun run = new CowCardRun())
		{
			run.StartWithHerd();
			List<string> licence = null, device = null;
			run.Answer<AboutForm>(f => {
				licence = Rows(Get<DataGrid>(f, "dataGridLicense"));
				device = Rows(Get<DataGrid>(f, "dataGridSDCard"));
				Ui.Shot("cowcard-about");
				f.Close();
			});
			run.Click("menuItemAbout");
			Assert.Contains(licence, r => r.StartsWith("Permissions="));
			Assert.Contains("Herd=H1", device);
			// The device grid needs an SD row with a value after the equals sign.
			Assert.Contains(device, r => r.StartsWith("SD=") && r.Length > 3);
			Assert.Empty(run.messages);
		}
	}

	[Fact]
	public void TestNetworkReachesTheHerdServerAndParsesItsTables()
	{
		using (CowCardRun run = new CowCardRun())
		{
			string serverData = Path.Combine(run.root, "server");
			HerdFixture.MakeServerData(serverData);
			run.StartServer(serverData);
			run.Start();
			// First run uses the address without a port, so the port comes from HERD_SERVER_PORT.
			Hashtable results = NetworkResults(run);
			Assert.Equal("True", results["Pings DC305"]);
			Assert.Equal("True", results["Parses Overhead"]);
			Assert.Equal("True", results["Newest License"]);

			// an address with its own port
			MainForm.serverAddress = "127.0.0.1:" + Environment.GetEnvironmentVariable("HERD_SERVER_PORT");
			Environment.SetEnvironmentVariable("HERD_SERVER_PORT", "9");
			results = NetworkResults(run);
			Assert.Equal(new object[] {"True", "True", "True"}, new object[] {results["Pings Server"], results["Parses Overhead"], results["Newest License"]});

			// A busy file in the server's data makes Parses Overhead report False - DC305 Busy.
			File.WriteAllText(Path.Combine(serverData, "busy"), "");
			Assert.Equal("False - DC305 Busy", NetworkResults(run)["Parses Overhead"]);
			Assert.Empty(run.messages);
		}
	}

	[Fact]
	public void ExitSavesTheSettingsTheNextStartReads()
	{
		using (CowCardRun run = new CowCardRun())
		{
			run.Start();
			MainForm.serverAddress = "127.0.0.3";
			MainForm.setupProperties["PenMask"] = 6;
			MainForm.setupProperties["RefreshControls"] = true;
			run.Restart();
			// One key=value per line in this order; keys not set here keep their defaults, such as
			// RFIDPort COM8: and LongTimeouts False.
			Assert.Equal("ServerAddress=127.0.0.3|RFIDPort=COM8:|LongTimeouts=False|PenMask=6|RefreshControls=True",
				string.Join("|", File.ReadAllLines(Path.Combine(run.data, "Settings.txt"))));
			// After the restart the static settings are read back from the file.
			Assert.Equal("127.0.0.3", MainForm.serverAddress);
			Assert.Equal(6, MainForm.setupProperties["PenMask"]);
			Assert.Equal(true, MainForm.setupProperties["RefreshControls"]);
			Assert.Equal(false, MainForm.setupProperties["LongTimeouts"]);
		}
	}

	[Fact]
	public void ScannedTagShowsHerCardAndAnUnknownTagIsGivenAnId()
	{
		using (CowCardRun run = new CowCardRun())
		{
			string com = Path.Combine(run.root, "com8");
			// An external process makes a pseudo-terminal linked at com and copies its standard
			// input to it, so each write arrives as reader input.
			ProcessStartInfo psi = new ProcessStartInfo("socat", "-u STDIN pty,raw,echo=0,link=" + com);
			psi.UseShellExecute = false;
			psi.RedirectStandardInput = true;
			Process reader = Process.Start(psi);
			try
			{
				Assert.True(run.Pump(() => File.Exists(com)), "reader's port");
				// Maps the app's COM8: onto that terminal; set before start so the RFID reader
				// opens it.
				Environment.SetEnvironmentVariable("COM_PORT_MAP", "COM8:=" + com);
				run.StartWithHerd();
				run.Click("menuItemRFID");
				string shown = null;
				run.Answer<ViewCowForm>(f => { shown = f.Text; Ui.Press(f, "Exit"); });
				// A known tag ending in CR LF: cow 108's card shows.
				reader.StandardInput.Write("982000000000108\r\n");
				reader.StandardInput.Flush();
				Assert.True(run.Pump(() => shown != null), "card of the scanned cow");
				Assert.Equal("Cow 108", shown);

				shown = null;
				GC.Collect();		// the reader must outlast a garbage collection (its signal)
				run.Answer<InitNumberForm>(f => Keypad(f, "101"));
				run.Answer<ViewCowForm>(f => { shown = f.Text; Ui.Press(f, "Exit"); });
				// An unknown tag with a space in it: the app asks for an id, 101, and stores the
				// tag without the space in a NewCow transaction.
				reader.StandardInput.Write("982 000000000555\r\n");
				reader.StandardInput.Flush();
				Assert.True(run.Pump(() => shown != null), "card of the cow given the tag");
				Assert.Equal("Cow 101", shown);
				Assert.Equal("101", run.form.cowCard.herd.getIdFromEid("982000000000555"));
				Hashtable newCow = (Hashtable)run.Transactions()[0];
				Assert.Equal("NewCow 101 982000000000555", newCow["ObjectType"] + " " + newCow["id"] + " " + newCow["eid"]);
				Assert.Empty(run.messages);
			}
			finally
			{
				// Runs even when an assertion fails: removes the map, stops RFID, then kills the
				// process and waits for it.
				Environment.SetEnvironmentVariable("COM_PORT_MAP", null);
				if (run.form != null) run.form.cowCard.disableRFID();
				reader.Kill();
				reader.WaitForExit();
			}
		}
	}

	/// <summary>Test Network from the menu: each line's result once Exit is enabled.</summary>
	static Hashtable NetworkResults(CowCardRun run)
	{
		Hashtable results = new Hashtable();
		// The handler runs only once Exit is enabled, so every line's result is in place when
		// read.
		run.Answer<TestNetworkForm>(f => {
			foreach (NetworkTest t in (IList)Get<DataGrid>(f, "dataGrid1").DataSource)
				results[t.Description] = t.Result;
			Ui.Press(f, "Exit");
		}, f => Get<Button>(f, "buttonExit").Enabled);
		run.Click("menuItemTestNetwork");
		return results;
	}

	/// <summary>The rows of a grid of AboutForm rows, as "Col0=Col1".</summary>
	static List<string> Rows(DataGrid grid)
	{
		List<string> rows = new List<string>();
		foreach (object row in (IList)grid.DataSource)
			rows.Add(row.GetType().GetProperty("Col0").GetValue(row, null) + "=" + row.GetType().GetProperty("Col1").GetValue(row, null));
		return rows;
	}

	public static T Get<T>(object o, string field)
	{
		return (T)Ui.Get(o, field);
	}

	/// <summary>Types the digits on the keypad of an InitNumberForm, then Ent.</summary>
	public static void Keypad(Form f, string digits)
	{
		// Each digit is pressed as the button with that text.
		foreach (char c in digits)
			Ui.Press(f, c.ToString());
		Ui.Press(f, "Ent");
	}
}

/// <summary>
/// A CowCard (MainForm) with its data folder and storage card in a temp folder. The modal dialogs it
/// opens are answered in order by Answer handlers; a message box is recorded as "caption|text" and
/// closed, and a dialog nobody answers is closed after 10 s so a test cannot hang.
/// </summary>
sealed class CowCardRun : IDisposable
{
	public string root, data;
	public MainForm form;
	public Stubs.HerdServer server;
	public List<string> messages = new List<string>();
	/// <summary>
	/// Pairs of (matches, action); only the head is tried, so handlers must be queued in the order
	/// their dialogs open.
	/// </summary>
	Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> answers = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();
	/// <summary>
	/// A Windows Forms timer ticks on the UI thread, even inside a dialog's modal loop.
	/// </summary>
	System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
	/// <summary>
	/// waiting is the box already answered or the dialog being timed since waitingSince; busy is a
	/// dialog whose handler is queued but not yet run.
	/// </summary>
	Form waiting, busy;
	DateTime waitingSince;
	/// <summary>
	/// MessageBox's private form type and text field, found once by reflection.
	/// </summary>
	static FieldInfo msgboxText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
		.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);

	public CowCardRun()
	{
		root = HerdFixture.TempDir();
		data = Path.Combine(root, "CowCard");
		Environment.SetEnvironmentVariable("COWCARD_DATA_DIR", data);
		Environment.SetEnvironmentVariable("STORAGE_CARD_DIR", Path.Combine(root, "Storage Card"));
		Environment.SetEnvironmentVariable("MY_DOCUMENTS_DIR", Path.Combine(root, "My Documents"));
		// Default address without a port; tests with their own port change it.
		MainForm.serverAddress = "127.0.0.1";
		Overhead.Today = HerdFixture.T;
		timer.Interval = 50;
		timer.Tick += answer;
		timer.Start();
	}

	public void StartServer(string serverData)
	{
		int port;
		server = Loopback.StartServer(serverData, out port);
		// The app reads this port when the address has none.
		Environment.SetEnvironmentVariable("HERD_SERVER_PORT", port.ToString());
	}

	public void Start()
	{
		MainForm.instance = null;
		// Clearing the static instance and the shared herd gives each Start a fresh app.
		Services.herd = null;		// no herd from an earlier test
		form = new MainForm();
		form.Show();
		Application.DoEvents();
	}

	public void StartWithHerd()
	{
		HerdFixture.MakeHerd(data);
		Start();
	}

	/// <summary>Exit (through ShutDownForm) and start again.</summary>
	public void Restart()
	{
		// Closing runs the app's exit path, which writes Settings.txt for the next start.
		form.Close();
		Start();
	}

	public void Answer<T>(Action<T> act, Func<T, bool> ready = null) where T : Form
	{
		// The typed handler matches only a T that is ready, such as a TestNetworkForm with Exit
		// enabled.
		answers.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(
			f => f is T && (ready == null || ready((T)f)), f => act((T)f)));
	}

	public void Click(string menuItem)
	{
		CowCardStartTests.Get<MenuItem>(form, menuItem).PerformClick();
	}

	/// <summary>Cow ID on the keypad; for a pen check that asks, the button to press.</summary>
	public void Cow(string id, string penButton = null)
	{
		Answer<InitNumberForm>(f => CowCardStartTests.Keypad(f, id));
		if (penButton != null)
			Answer<ValidatePenDialog>(f => Ui.Press(f, penButton));
		Click("menuItemCowId");
		// Every queued handler must have run, so an expected pen dialog that never came fails
		// here.
		Assert.Empty(answers);
	}

	public ArrayList Transactions()
	{
		ArrayList all = new ArrayList();
		foreach (string file in Prevayler.Transaction.getTransactions())
			all.AddRange(Prevayler.Transaction.dePersistXmlFile(file));
		return all;
	}

	/// <summary>The PenRecords written, as "cow pen moveFlag".</summary>
	public List<string> PenRecords()
	{
		List<string> records = new List<string>();
		foreach (Hashtable t in Transactions())
			if ("PenRecord".Equals(t["ObjectType"]))
				records.Add(t["cowID"] + " " + t["scanPen"] + " " + t["moveFlag"]);
		return records;
	}

	/// <summary>Runs the UI until the condition holds (true) or 30 s pass (false).</summary>
	public bool Pump(Func<bool> until)
	{
		return Ui.Pump(until);
	}

	void answer(object sender, EventArgs e)
	{
		Form top = null;
		// Searches from the newest open form for the topmost visible modal one.
		for (int i = Application.OpenForms.Count - 1; i >= 0 && top == null; i--)
			if (Application.OpenForms[i].Visible && Application.OpenForms[i].Modal)
				top = Application.OpenForms[i];
		// A dialog with a handler pending is skipped, so it is not answered twice.
		if (top == null || top == busy) return;
		if (msgboxText.DeclaringType.IsInstanceOfType(top))
		{
			// DialogResult closes the box; the check stops recording it again if it is still open
			// on the next tick.
			if (top == waiting) return;
			waiting = top;
			messages.Add(top.Text + "|" + msgboxText.GetValue(top));
			top.DialogResult = DialogResult.OK;
		}
		else if (answers.Count > 0 && answers.Peek().Key(top))
		{
			// run outside the tick, so a dialog the answer opens gets ticks of its own
			Action<Form> act = answers.Dequeue().Value;
			Form f = busy = top;
			f.BeginInvoke((MethodInvoker)delegate {
				// busy is cleared as the handler starts, so dialogs it opens are answered by later
				// ticks.
				busy = null;
				try
				{
					act(f);
				}
				catch (Exception ex)
				{
					// The failure is recorded in messages, which later fails Assert.Empty, and the
					// dialog is closed so the test goes on.
					messages.Add("failed|" + ex);
					f.Close();
				}
			});
		}
		else if (top != waiting)
		{
			waiting = top;
			// A new dialog with no handler starts its 10 s clock.
			waitingSince = DateTime.Now;
		}
		else if (DateTime.Now - waitingSince > TimeSpan.FromSeconds(10))
		{
			// Recorded as unanswered with the form's type name, then closed.
			messages.Add("unanswered|" + top.GetType().Name);
			top.Close();
		}
	}

	public void Dispose()
	{
		// The timer stops first, so no answer runs while the form closes; the finally still stops
		// the server and clears the variables if closing throws.
		timer.Stop();
		timer.Dispose();
		try
		{
			if (form != null && !form.IsDisposed) form.Close();
		}
		finally
		{
			if (server != null) server.Stop();
			foreach (string name in new string[] { "COWCARD_DATA_DIR", "STORAGE_CARD_DIR", "MY_DOCUMENTS_DIR", "HERD_SERVER_PORT" })
				Environment.SetEnvironmentVariable(name, null);
		}
	}
}
