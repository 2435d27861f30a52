/*
 * Drives the breeding grid form through the controls a user taps and checks the grid's model, the
 * message boxes and the files written. Each test builds a Barn, which makes a herd in a temp
 * folder, starts a MainForm and runs a background thread that answers every modal dialog. The test
 * then opens the grid, types or scans cows, and reads rows back through the grid's model. Dialog
 * answers come from Barn's fields (sire, code, tech, text, screen) or from an onDialog hook. A
 * value or hook must be set before the click that opens its dialog, because the watcher answers as
 * soon as the dialog shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CowCardAxim;
using Xunit;

/// <summary>
/// CowCard's breeding grid, driven as the user drives it: keypad, scans, the
/// pickers and dialogs, on the fixture herd H1 in a temp folder.
/// </summary>
public class BreedingTests
{
	[Fact]
	public void CowsAreEnteredByKeypadAndScanWithSireCodeAndTech()
	{
		using (Barn b = new Barn())
		{
			b.main.cowCard.herd.overhead.techList.Add("9");                // a technician with no name
			b.Open();
			// The grid must lie fully inside its parent's client area, right and bottom edges
			// included.
			Assert.True(b.Grid().Right <= b.Grid().Parent.ClientSize.Width && b.Grid().Bottom <= b.Grid().Parent.ClientSize.Height);
			for (int i = 0; i < 3; i++) b.Click("buttonDirection");        // Id>Sire>BC>TC
			// Each id is followed by four Enters: after the direction presses, the grid prompts
			// for sire, bred code and technician, and Barn answers with its defaults. The
			// technician answered as Barn's default tech is stored as 7.
			b.Keypad("101EEEE");
			b.Keypad("999EEEE");                                            // not in herd: Add? Yes
			b.Keypad("102EEEE");
			b.Keypad("103EEEE");
			b.Keypad("106EEEE");
			b.Keypad("105EEEE");
			// A scan enters only the id and marks the row with method R, where keypad rows get T.
			// The three Enters that follow fill sire, code and technician for that row.
			b.form.processScan("108", "R");
			b.Keypad("EEE");
			string[] ids = { "101", "999", "102", "103", "106", "105", "108" };
			for (int i = 0; i < ids.Length; i++)
			{
				Breeding r = b.Model().getBreeding(i);
				Assert.Equal(ids[i], r.ID);
				// Index 6 is the scanned cow 108, hence R; every keypad row has T.
				Assert.Equal(new string[] { "7HO555", "A", "7", i == 6 ? "R" : "T" }, new string[] { r.Sire, r.BredCode, r.Tech, r.ScanMethod });
			}
			Assert.Equal("Add", b.Model().getBreeding(1).Remark);
			Assert.Equal("2", b.Model().getBreeding(0).Item1);                 // LACT in the Info tab
			Assert.True(b.Seen("Cow 999 not in herd, Add?"));
			Assert.True(b.Seen("Cow 102 is marked as Do Not Breed!"));
			Assert.True(b.Seen("Cow 103 is already pregnant!"));
			Assert.True(b.Seen("Cow 106 freshened 40 days ago!"));
			Assert.True(b.Seen("Cow 105 is 300 days old which is younger than minimum age of 365 days!"));
			// Exactly five boxes: the valid cows 101, 108 and the rest raise none.
			Assert.Equal(5, b.seen.Count);
			b.tech = "9";
			// Moving the current cell onto column 4 of row 0 makes the grid ask for the technician
			// again, now answered with 9, and only row 0 changes.
			b.Grid().CurrentCell = new DataGridCell(0, 4);
			Assert.Equal("9", b.Model().getBreeding(0).Tech);
			b.Shot("breeding-entered");
		}
	}

	[Fact]
	public void AScreenedCowIsBredOrRefused()
	{
		using (Barn b = new Barn())
		{
			b.Open();
			((CheckBox)Ui.Get(b.form, "checkBoxScreenCow")).CheckState = CheckState.Checked;   // as a tap does
			b.screen = "Breed";
			b.Keypad("101E");
			b.screen = "Don't Breed";
			b.Keypad("106E");
			Assert.Equal("101", b.Model().getBreeding(0).ID);
			// The refused cow 106 leaves row 1 empty, so the grid keeps only what was bred.
			Assert.Equal("", b.Model().getBreeding(1).ID);
			// One ViewCowForm per cow entered, both answered.
			Assert.Equal(2, b.screened.Count);
		}
	}

	[Fact]
	public void FillSireAndFillCodeGoToEveryCow()
	{
		using (Barn b = new Barn())
		{
			b.Open();
			// Only ids are entered, so Fill Sire and Fill Code supply the other columns.
			b.Keypad("101E106E");
			b.sire = "7HO777";
			b.Click("buttonFillSire");
			b.code = "N";
			b.Click("buttonFillCode");
			// Rows 0 and 1 get the filled values; the empty row 2 does not.
			Assert.Equal(new string[] { "7HO777", "N", "7HO777", "N", "", "" }, new string[] {
				b.Model().getBreeding(0).Sire, b.Model().getBreeding(0).BredCode, b.Model().getBreeding(1).Sire,
				b.Model().getBreeding(1).BredCode, b.Model().getBreeding(2).Sire, b.Model().getBreeding(2).BredCode });
		}
	}

	[Fact]
	public void InsertAndDeleteMoveWholeBreedings()
	{
		using (Barn b = new Barn())
		{
			b.Open();
			b.Keypad("101E106E108E");
			b.sire = "7HO777";
			b.Click("buttonFillSire");
			b.Grid().CurrentCell = new DataGridCell(1, 1);
			// Insert at row 1 shifts 106 and 108 down one row, sires included, and leaves row 1
			// blank.
			b.Grid().ContextMenu.MenuItems[0].PerformClick();               // Insert
			Assert.Equal("101,,106,108", b.Ids(4));
			Assert.Equal("7HO777", b.Model().getBreeding(2).Sire);
			b.Grid().CurrentCell = new DataGridCell(0, 1);
			// Deleting row 0 shifts every row up one, so the blank row lands at 0.
			b.Grid().ContextMenu.MenuItems[1].PerformClick();               // Delete
			Assert.Equal(",106,108,", b.Ids(4));
			Assert.Equal("", b.Model().getBreeding(0).Sire);
			// Row numbers are 1-based and renumbered after the delete: row 0 shows 1.
			Assert.Equal("1", b.Model().getBreeding(0).Row);
		}
	}

	[Fact]
	public void PostingAsksForTechnicianAndDateAndWritesTheSet()
	{
		using (Barn b = new Barn())
		{
			b.main.cowCard.herd.overhead.techList.Add("9");                // a technician with no name
			b.Open();
			b.Keypad("101E");
			// A row with only an id, and no sire, is refused as incomplete, and no file is
			// written.
			b.Click("buttonPost");
			Assert.True(b.Seen("Your data is incomplete!"));
			Assert.Empty(BreedingSet.getPostedFiles());
			DateTime when = DateTime.Today.AddDays(5);
			b.Keypad("106E");
			// Post fills the sire and picks technician 9 and a date five days ahead. The
			// future-date box is accepted with OK and the set is still written.
			b.Post("9", when);
			Assert.True(b.Seen("is in the future"));
			FileInfo[] posted = BreedingSet.getPostedFiles();
			Assert.Single(posted);
			BreedingSet set = new BreedingSet(posted[0].FullName);
			// The posted file reads back in grid order, one entry per cow in each list.
			Assert.Equal(new object[] { "101", "106" }, set.ids.ToArray());
			Assert.Equal(new object[] { "9", "9" }, set.techs.ToArray());
			Assert.Equal(when, (DateTime)set.eventDates[1]);
			// Posting clears the unposted grid and adds the file to the posted grid.
			Assert.Equal("", b.Model().getBreeding(0).ID);
			Assert.Equal(1, ((FileInfo[])((DataGrid)Ui.Get(b.form, "gridPostedBreedings")).DataSource).Length);
		}
	}

	[Fact]
	public void ClosingThePostFormByItsTitleBarPostsNothing()
	{
		using (Barn b = new Barn())
		{
			b.Open();
			b.Keypad("101E");
			b.sire = "7HO777";
			b.Click("buttonFillSire");
			// The hook presses Post with no technician chosen, which the form refuses with a box,
			// then closes the form. Returning true keeps Barn's default answer off.
			b.onDialog = f => { if (!(f is BreedingPostForm)) return false; Ui.Press(f, "Post"); f.Close(); return true; };
			b.Click("buttonPost");                                          // refused (no technician), then closed
			Assert.True(b.Seen("Must select technician!"));
			Assert.Empty(BreedingSet.getPostedFiles());
			// Nothing posted, so the unposted row stays as it was.
			Assert.Equal("101", b.Model().getBreeding(0).ID);
		}
	}

	[Fact]
	public void APostedSetIsEditedThenZapped()
	{
		using (Barn b = new Barn())
		{
			b.Open();
			b.Keypad("101E106E");
			b.Post("7 Jones", DateTime.Today);
			// Text that the InitTextForm opened for the Sire cell will be given.
			b.text = "7HO999";
			b.onDialog = f => {
				if (!(f is BreedingSetViewForm)) return false;
				BreedingGridRaw raw = (BreedingGridRaw)Ui.Get(f, "grid");
				raw.CurrentCell = new DataGridCell(0, 2);                   // Sire: the text editor
				// The cell's click handler is called directly, as a tap would call it, and opens
				// the text editor that Barn answers with b.text.
				raw.clickHandler(raw, EventArgs.Empty);
				Ui.Press(f, "Zap");
				return true;
			};
			// Clicking row 0 of the posted grid opens the set in a BreedingSetViewForm, which the
			// hook edits and zaps.
			b.Click("gridPostedBreedings", 0);
			Assert.Empty(BreedingSet.getPostedFiles());
			FileInfo[] zapped = BreedingSet.getZappedFiles();
			Assert.Single(zapped);
			// The zapped file carries the edit made in the view form.
			Assert.Equal("7HO999", new BreedingSet(zapped[0].FullName).sires[0]);
		}
	}

	[Fact]
	public void AZappedSetIsUnzappedOrDeleted()
	{
		using (Barn b = new Barn())
		{
			b.Open();
			b.Keypad("101E106E");
			// Zap asks a question that Barn answers Yes, which moves the unposted rows into a
			// zapped set and empties the grid.
			b.Click("buttonZap");
			Assert.True(b.Seen("Are you sure you want to zap the unposted breedings?"));
			Assert.Equal(",", b.Ids(2));
			b.onDialog = f => { if (!(f is BreedingSetViewForm)) return false; Ui.Press(f, "Unzap"); return true; };
			b.Click("dataGridZap", 0);
			// Unzap puts the zapped rows back in the grid and removes the zapped file.
			Assert.Equal("101,106", b.Ids(2));
			Assert.Empty(BreedingSet.getZappedFiles());
			b.Click("buttonZap");
			b.onDialog = f => { if (!(f is BreedingSetViewForm)) return false; Ui.Press(f, "Delete"); return true; };
			b.Click("dataGridZap", 0);
			// Delete removes the zapped set without restoring its rows.
			Assert.Empty(BreedingSet.getZappedFiles());
			Assert.Equal(",", b.Ids(2));
		}
	}

	[Fact]
	public void UnpostedBreedingsAreThereAfterARestart()
	{
		using (Barn b = new Barn())
		{
			b.Open();
			b.Keypad("101E");
			b.form.processScan("108", "R");
			b.sire = "HEAT";
			b.Click("buttonFillSire");
			b.Click("buttonExit");
			// Exit then a fresh start and grid reload the unposted rows from disk, keeping each
			// row's sire and scan method.
			b.Start();
			b.Open();
			Assert.Equal("101,108", b.Ids(2));
			Assert.Equal("HEAT", b.Model().getBreeding(1).Sire);
			Assert.Equal("R", b.Model().getBreeding(1).ScanMethod);
		}
	}

	[Fact]
	public void ACorruptUnpostedSetIsMovedAside()
	{
		using (Barn b = new Barn())
		{
			string cache = Path.Combine(BreedingSet.getFolder(), "Unposted.xml");
			// A truncated XML struct that cannot be read as a set.
			File.WriteAllText(cache, "<struct><member><name>ids</name>");
			b.Open();
			Assert.True(b.Seen("Your unposted breeding data is corrupt!"));
			// The unreadable file is moved aside under a .BAK extension with its content
			// unchanged, and the grid starts empty and still takes entries.
			Assert.False(File.Exists(cache));
			string[] bak = Directory.GetFiles(BreedingSet.getFolder(), "*.BAK");
			Assert.Single(bak);
			Assert.Equal("<struct><member><name>ids</name>", File.ReadAllText(bak[0]));
			b.Keypad("101E");
			Assert.Equal("101", b.Model().getBreeding(0).ID);
		}
	}

	[Fact]
	public void TheToDoListByPenLosesTheCowsBred()
	{
		using (Barn b = new Barn())
		{
			string lists = Path.Combine(Path.Combine(b.dir, "H1"), "Lists");
			Directory.CreateDirectory(lists);
			string zb = Path.Combine(lists, "ZBGRID.XML");
			Hashtable top = new Hashtable();
			top["cows"] = new ArrayList(new object[] { 101, 102, 103, 104, 105, 106 });
			top["title"] = "Breed";
			// The worklist file is an envelope with the title and cow list, followed by appended
			// records for cows bred.
			Nwc.XmlRpc.ObjectSerializer.xmlEnvelopeSerialize(top, zb);
			for (int i = 0; i < 2; i++)                                     // bred twice: still done
				Nwc.XmlRpc.ObjectSerializer.xmlEnvelopeAppend(new ArrayList(new object[] { 103, DateTime.Now, 1, "T", true }), zb);
			// Pen 1 is chosen before opening, so the to-do list starts filtered to pen 1, and 103,
			// already done, is left out.
			b.main.cowCard.herd.currentPen = 1;
			b.Open();
			ComboBox pens = (ComboBox)Ui.Get(b.form, "comboBoxPens");
			ListBox todo = (ListBox)Ui.Get(b.form, "listBoxTodo");
			Assert.Equal("1", pens.SelectedItem);
			Assert.Equal("101,102,106", b.Items(todo));
			b.Keypad("101E");
			// A cow entered in the grid leaves the to-do list at once.
			Assert.Equal("102,106", b.Items(todo));
			pens.SelectedItem = "ALL";
			// ALL is stored as currentPen -1 and lists every cow not yet done from all pens.
			Assert.Equal(-1, b.main.cowCard.herd.currentPen);
			Assert.Equal("102,104,105,106", b.Items(todo));
			Assert.Equal(2, WorklistUtils.GetWorklistInfo(zb).DoneCows);
			((TabControl)Ui.Get(b.form, "tabControl1")).SelectedIndex = 4;
			b.Shot("breeding-todo");
		}
	}
}

/// <summary>
/// A CowCard (new MainForm()) on herd H1 in a temp folder, a breeding grid form on it, and a
/// watcher that answers the modal dialogs: message boxes by answer (recorded in seen), the sire,
/// code, technician, text and screening dialogs with the values set here, others by onDialog.
/// A dialog still open after 15 s is closed, so no test waits for ever.
/// </summary>
sealed class Barn : IDisposable
{
	/// <summary>
	/// Temp root holding herd H1; also the data folder the app reads.
	/// </summary>
	public string dir;
	public MainForm main;
	public BreedingGridForm form;
	public List<string> seen = new List<string>();
	public List<string> screened = new List<string>();
	/// <summary>
	/// Default answers the watcher gives to the sire, code, technician, text and screening dialogs.
	/// </summary>
	public string sire = "7HO555", code = "A", tech = "7 Jones", text = "", screen = "Breed";
	/// <summary>
	/// Hook tried before the defaults; true means it handled the form.
	/// </summary>
	public Func<Form, bool> onDialog = f => false;
	/// <summary>
	/// volatile so the watcher thread sees the flag Dispose sets.
	/// </summary>
	volatile bool stop;
	Thread watcher;

	public Barn()
	{
		dir = HerdFixture.TempDir();
		// Set before Start so the new MainForm and its herd use the temp folders.
		Environment.SetEnvironmentVariable("COWCARD_DATA_DIR", dir);
		Environment.SetEnvironmentVariable("STORAGE_CARD_DIR", Path.Combine(dir, "Storage Card"));
		HerdFixture.MakeHerd(dir);
		Start();
		watcher = new Thread(watch);
		// A background thread cannot keep the test process alive after the tests end.
		watcher.IsBackground = true;
		watcher.Start();
	}

	/// <summary>CowCard's start, as after a restart.</summary>
	public void Start()
	{
		MainForm.instance = null;
		// Clearing the static instance and the shared herd makes new MainForm() start from
		// scratch, as after a restart.
		Services.herd = null;                                               // not the herd of an earlier test
		main = new MainForm();
		// Today is pinned to the fixture day, so day-based warnings such as age and days fresh
		// give fixed numbers.
		Overhead.Today = HerdFixture.T;
	}

	/// <summary>Opens the grid as the Breeding Grid menu item does.</summary>
	public void Open()
	{
		form = new BreedingGridForm();
		form.Herd = main.cowCard.herd;
		form.setPlayCowFoundSound(true);
		form.Show();
		// Lets the form finish loading before the test touches its controls.
		Pump();
	}

	public BreedingGridModel Model() { return (BreedingGridModel)Ui.Get(form, "breedingGridModel"); }
	public BreedingGrid Grid() { return (BreedingGrid)Ui.Get(form, "gridUnpostedBreedings"); }

	public string Ids(int rows)
	{
		// Joins the IDs of the first rows rows with commas; a blank row gives an empty field, for
		// example ",106,108,".
		string[] ids = new string[rows];
		for (int i = 0; i < rows; i++) ids[i] = Model().getBreeding(i).ID;
		return String.Join(",", ids);
	}

	public string Items(ListBox list)
	{
		List<string> items = new List<string>();
		foreach (object o in list.Items) items.Add(o.ToString());
		return String.Join(",", items.ToArray());
	}

	public bool Seen(string part)
	{
		// seen is also written by answer; the lock keeps the two apart.
		lock (seen) return seen.Exists(s => s.Contains(part));
	}

	/// <summary>Gives the cows a sire, then posts with the technician and date.</summary>
	public void Post(string technician, DateTime date)
	{
		sire = "7HO555";
		Click("buttonFillSire");
		// The hook handles only BreedingPostForm, so Fill Sire's dialog above keeps Barn's default
		// answer.
		onDialog = f => {
			if (!(f is BreedingPostForm)) return false;
			ComboBox c = (ComboBox)Ui.Get(f, "comboBoxTechnician");
			c.SelectedItem = technician;
			((DateTimePicker)Ui.Get(f, "m_picker")).Value = date;
			Ui.Press(f, "Post");
			return true;
		};
		Click("buttonPost");
		// Reset so later dialogs fall back to the defaults.
		onDialog = f => false;
	}

	/// <summary>Clicks a button by field name, or a row of a grid by field name and row.</summary>
	public void Click(string name, int row = -1)
	{
		if (row < 0)
			((Button)Ui.Get(form, name)).PerformClick();
		else
		{
			// dataGridZap names the zapped grid's handler, dataGridZap_Click, while the grid field
			// itself is gridZappedBreedings; other names serve for both.
			DataGrid grid = (DataGrid)Ui.Get(form, name == "dataGridZap" ? "gridZappedBreedings" : name);
			((TabControl)Ui.Get(form, "tabControl1")).SelectedTab = (TabPage)grid.Parent;
			Pump();
			grid.CurrentCell = new DataGridCell(row, 0);
			// The form's private row-click handler is invoked by reflection with the form as
			// sender.
			form.GetType().GetMethod(name + "_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
		}
		Pump();
	}

	/// <summary>The window's keypad: digits, '.', E(NT), C(LR), D(EL).</summary>
	public void Keypad(string keys)
	{
		foreach (char k in keys)
			Click("buttonVK_" + (k == '.' ? "DOT" : k == 'E' ? "ENTER" : k == 'C' ? "CLEAR" : k == 'D' ? "BS" : "0" + k));
	}

	public static void Pump()
	{
		// Several rounds of DoEvents with short sleeps give answers queued by BeginInvoke time to
		// run.
		for (int i = 0; i < 5; i++) { Application.DoEvents(); Thread.Sleep(5); }
	}

	/// <summary>
	/// First ListBox directly in the form, used for ItemSelector's technician list; null if there
	/// is none.
	/// </summary>
	static ListBox list(Control c)
	{
		foreach (Control child in c.Controls)
			if (child is ListBox) return (ListBox)child;
		return null;
	}

	public void Shot(string name)
	{
		Pump();
		Ui.Shot(name);
	}

	/// <summary>
	/// Order matters: a message box first, then onDialog, then the default by form type; any other
	/// form is closed. For BreedingCodesForm, code A presses the AI button and any other code the
	/// Natural one.
	/// </summary>
	void answer(Form f)
	{
		// Message boxes are known by MessageBox's private nested form type, and their text is read
		// from its private field.
		Type box = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
		if (box.IsInstanceOfType(f))
		{
			string msg = (string)box.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
			lock (seen) seen.Add(f.Text + "|" + msg);
			// Questions, ending in ? or saying Are you sure, get Yes and all else OK. "Cow 999 not
			// in herd, Add?" gets Yes, so 999 is added.
			f.DialogResult = msg.EndsWith("?") || msg.Contains("Are you sure") ? DialogResult.Yes : DialogResult.OK;
		}
		else if (onDialog(f)) { }
		else if (f is InitSireIDForm) { ((TextBox)Ui.Get(f, "textBoxSire")).Text = sire; Ui.Press(f, "OK"); }
		else if (f is BreedingCodesForm) Ui.Press(f, code == "A" ? "A AI" : "N Natural");
		else if (f is ItemSelector) { list(f).SelectedItem = tech; Ui.Press(f, "OK"); }
		else if (f is InitTextForm) { ((InitTextForm)f).setText(text); Ui.Press(f, "OK"); }
		else if (f is ViewCowForm) { screened.Add(screen); Ui.Press(f, screen); }
		else f.Close();
	}

	void watch()
	{
		// A form leaves this when it hides, so a dialog kept and shown again is answered again.
		Dictionary<Form, DateTime> answered = new Dictionary<Form, DateTime>();
		while (!stop)
		{
			// Polls the open forms every 50 ms.
			Thread.Sleep(50);
			Form[] open = Ui.OpenForms();
			if (open == null) continue;
			foreach (Form f in open)
			{
				// Only visible modal forms count as dialogs, so the main and grid forms are
				// skipped.
				if (f == null || !f.Modal || !f.Visible) continue;
				Form dialog = f;
				// A form closing between the check and BeginInvoke can throw; the error is dropped
				// and the next poll looks again.
				try
				{
					bool known;
					lock (answered) known = answered.ContainsKey(f);
					if (!known)
					{
						// This time starts the 15 s limit after which the dialog is closed.
						lock (answered) answered[f] = DateTime.Now;
						// The answer runs on the dialog's UI thread through BeginInvoke. The
						// VisibleChanged handler is added first, so hiding the dialog clears its
						// entry.
						dialog.BeginInvoke((MethodInvoker)delegate {
							dialog.VisibleChanged += delegate { if (!dialog.Visible) lock (answered) answered.Remove(dialog); };
							answer(dialog);
						});
					}
					else if (DateTime.Now - answered[f] > TimeSpan.FromSeconds(15))
						dialog.BeginInvoke((MethodInvoker)delegate { dialog.Close(); });
				}
				catch (Exception) { }
			}
		}
	}

	public void Dispose()
	{
		stop = true;
		// The watcher has ended before the form closes, so no answer reaches a closing form.
		watcher.Join();
		if (form != null && !form.IsDisposed) form.Close();
		Pump();
	}
}
