/*
 * Drives PocketTester's main window end to end through Parlor. Parlor builds temporary card and My
 * Documents folders, points the program at them with environment variables, and answers modal
 * dialogs from a background watcher thread. Each test sets answer, onDialog or the typed queues
 * before Start or Open, because dialogs raised during startup, such as the herd picker and the
 * milking number prompt, are answered as soon as they appear. Results are checked through the
 * window's fields, and through files written by the program or the test and read back with Turn
 * and SetupForm. Turn.herdcode and the environment variables are process-wide, so Parlor resets
 * them when it is built and when it is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PocketTester;
using Xunit;

/// <summary>
/// PocketTester's jobs that work from local data, each run from new Form1() on a storage card
/// and My Documents of its own (temp folders) with no herd server, the dialogs answered as a
/// user would (keypad buttons, list picks, Done/OK).
/// </summary>
public class PocketTesterTests
{
	[Fact]
	public void FirstRunSetupIsSavedAndReadBack()
	{
		// Parlor(false) writes no setup or master list, so opening the window goes through
		// first-time setup in SetupForm.
		using (Parlor p = new Parlor(false))
		{
			// The handler returns false for any other form, so the watcher's default answers still
			// deal with those dialogs.
			p.onDialog = f => {
				if (!(f is SetupForm)) return false;
				Parlor.Set(f, "textBoxNumberSides", "3");
				Parlor.Set(f, "textBoxNumberStalls", "6");
				((ComboBox)Ui.Get(f, "comboBoxServer")).SelectedIndex = 1;
				Parlor.Set(f, "textBoxCustom", "127.0.0.2");
				((ComboBox)Ui.Get(f, "comboBoxComPort")).SelectedIndex = 2;
				Ui.Shot("setup");
				Ui.Press(f, "Done");
				return true;
			};
			p.Open();
			// The wait ends only after the side count from setup is in the model and the connect
			// failure naming the typed address has been reported. No herd server is listening in
			// these tests.
			Assert.True(p.Pump(() => p.Model().getNumberSides() == 3 && p.Seen("Can not connect to DairyComp!\nServer IP is 127.0.0.2")), "set up");
			Ui.Shot("first-run");
			// A new SetupForm reads back the persisted values, so firstRun is false and the stall
			// count, address and port index match what was entered.
			SetupForm again = new SetupForm(new MilkTestModel(), new MilkGrid());
			Assert.False(again.firstRun);
			Assert.Equal("6", again.getNumberOfStalls());
			Assert.Equal("127.0.0.2", again.serverAddress);
			Assert.Equal(2, again.comboBoxComPort.SelectedIndex);
		}
	}

	[Fact]
	public void SetupSamplesOnlyTakesTheWeightColumnAwayAndFewerSidesKeepASideThatExists()
	{
		using (Parlor p = new Parlor(true))
		{
			p.onDialog = f => {
				if (!(f is SetupForm)) return false;
				Parlor.Set(f, "textBoxNumberSides", "1");
				// Control.OnClick is protected, so it is invoked by reflection to toggle the
				// checkbox as a tap would, running its click handler.
				typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Ui.Get(f, "checkBoxSamplesOnly"), new object[] { EventArgs.Empty });
				Ui.Press(f, "Done");
				return true;
			};
			p.Start();
			// The test moves to side 1 first, so cutting the parlor to one side must move the
			// selected side back to one that still exists.
			p.Click("buttonNextTurn");
			p.Click("buttonSetup");
			Assert.True(p.Model().isSamplesOnly());
			// With samples only set, the testing grid is left with three column styles once the
			// weight column is gone.
			Assert.Equal(3, ((DataGridTableStyle)Ui.Get(p.form, "testTableStyle")).GridColumnStyles.Count);
			// No message box with the caption "Number of Sides" may appear when the side count
			// drops from 2 to 1.
			Assert.False(p.Seen("Number of Sides|"));
			Assert.Equal(0, p.Model().getSelectedSide());
			p.Click("buttonNextTurn");
			// With a single side, Next Turn comes back to side 0, whose first stall is "1".
			Assert.Equal("1", ((StallTurn)p.Model()[0]).Stall);
		}
	}

	[Fact]
	public void PicksOneOfSeveralHerdsAtStartAndSelectHerdShowsOnlyTheOthersTurns()
	{
		using (Parlor p = new Parlor(true))
		{
			// A second herd folder gives two herds, so the program asks at startup which one to
			// use.
			p.MasterList("H2", "201,1,1,False,0,0,0", "202,1,1,False,0,0,0");
			// MasterList has just made H2 the current herd, so this cached turn, with cow 201 at
			// side 0, stall 0, is written for H2.
			MilkTestModel saved = new MilkTestModel(2, 4);
			saved.getStallTurn(0, 0).Cow = "201";
			new Turn(saved, 0).write("Turn0.cache");
			List<object> offered = new List<object>();
			// The dialog handler captures pick, so reassigning it later changes the answer given
			// to the next herd picker.
			string pick = "H1";
			p.onDialog = f => {
				if (!(f is CowCardAxim.ItemSelector)) return false;
				ListBox choices = (ListBox)Ui.Get(f, "listBoxChoices");
				offered.Clear();
				foreach (object o in choices.Items) offered.Add(o);
				choices.SelectedItem = pick;
				Ui.Shot("herd-picker");
				Ui.Press(f, "OK");
				return true;
			};
			p.Start();
			Assert.Equal(new object[] { "H1", "H2" }, offered.ToArray());
			Assert.Equal("H1", Turn.herdcode);
			// H1's master list, written by the Parlor constructor, holds four cows.
			Assert.Equal(4, ((ICollection)((DataGrid)Ui.Get(p.form, "dataGridHerd")).DataSource).Count);
			Assert.True(((MenuItem)Ui.Get(p.form, "menuItemSelectHerd")).Enabled);

			// unfinished turns of H1 on both sides stay with H1
			p.Keypad("101E");
			p.Click("buttonNextTurn");
			p.Keypad("103E");
			// This is read before the switch because getMasterList follows the current herdcode.
			string h1 = Turn.getMasterList().DirectoryName;
			pick = "H2";
			p.Click("menuItemSelectHerd");
			// After the switch, H2's cached side 0 holds cow 201, and side 1, which has no cache
			// in H2, is empty.
			Assert.True(p.Pump(() => "H2".Equals(Turn.herdcode) && p.Cows(0)[0] == "201"), "switched to H2");
			Assert.Equal(new string[] { "", "", "", "" }, p.Cows(1));
			// Cow 103, entered on side 1 before the switch, was saved in H1's folder as
			// Turn1.cache.
			Assert.Equal("103", new Turn(Path.Combine(h1, "Turn1.cache")).cows[0]);
		}
	}

	[Fact]
	public void MilkingNumberPromptRefusesAnInvalidNumber()
	{
		using (Parlor p = new Parlor(true))
		{
			// The prompt gets "7" first, which is refused with the error box, and then "3", which
			// becomes the milking.
			p.Type("Milking Number", "7", "3");
			p.Start();
			Assert.True(p.Seen("Error|Invalid milking number!"));
			Assert.Equal(3, p.Model().milking);
		}
	}

	[Fact]
	public void KeypadAndKeysEnterCowsWeightsAndCarWithTheGridsChecks()
	{
		using (Parlor p = new Parlor(true))
		{
			// Duplicate-cow questions are answered No and not-in-herd questions Yes. Every other
			// box gets OK.
			p.answer = (caption, text) => text.Contains("already entered") ? DialogResult.No : text.Contains("not in herd") ? DialogResult.Yes : DialogResult.OK;
			p.onDialog = f => {
				if (!(f is SickCodesForm)) return false;
				Ui.Press(f, "5 - Heat");
				return true;
			};
			p.Start();
			p.Keypad("101E");
			// Keyboard entry of 101 into the next stall repeats cow 101. The duplicate question is
			// declined, and the keypad's C then clears that stall before 999 is entered there.
			p.Keys("101\r");
			Assert.True(p.Seen("Cow 101 already entered, Accept anyway?"));
			p.Keypad("C999E");
			Assert.True(p.Seen("Cow 999 not in herd, Add?"));
			// DataGridCell takes the row first and the column second; column 2 is the weight.
			// Weights are typed without a point, so 452 is read as 45.2 and refused as greater
			// than 25, and C245E then stores 24.5.
			p.Grid().CurrentCell = new DataGridCell(0, 2);
			p.Keys("452\r");
			Assert.True(p.Seen("45.2 > 25"));
			p.Keypad("C245E");
			// Selecting column 3 of row 0 brings up SickCodesForm, which onDialog answers with "5
			// - Heat". That stores sick code "5".
			p.Grid().CurrentCell = new DataGridCell(0, 3);
			Ui.Shot("entered");
			StallTurn first = p.Model().getStallTurn(0, 0), second = p.Model().getStallTurn(0, 1);
			Assert.Equal(new string[] { "101", "24.5", "5" }, new string[] { first.Cow, first.Weight, first.SickCode });
			Assert.Equal(new string[] { "999", "Add" }, new string[] { second.Cow, second.eventRemark });
			// The accepted new cow is also logged in the validation list as "Not in Herd (Added)".
			Assert.Equal("Not in Herd (Added)", ((Turn.ValidationError)Turn.getValidationErrorsList()[0]).Remark);
		}
	}

	[Fact]
	public void AdvanceModesCycleAndIdWtGoesCowWeightNextCow()
	{
		using (Parlor p = new Parlor(true))
		{
			p.Start();
			List<string> modes = new List<string>();
			// Four clicks from the starting mode pass through every mode and back to Advance Down.
			for (int i = 0; i < 4; i++)
			{
				p.Click("buttonDirection");
				modes.Add(((Button)Ui.Get(p.form, "buttonDirection")).Text);
			}
			Assert.Equal(new string[] { "Advance Up", "Advance O-E", "Advance Id-Wt", "Advance Down" }, modes.ToArray());
			// Three more clicks from Advance Down land on Advance Id-Wt.
			p.Click("buttonDirection");
			p.Click("buttonDirection");
			p.Click("buttonDirection");
			p.Keypad("101E");
			// In Id-Wt mode, entering a cow moves to the weight column of the same row, and
			// entering a weight moves to the cow column of the next row.
			Assert.Equal(new DataGridCell(0, 2), p.Grid().CurrentCell);
			p.Keypad("245E");
			Assert.Equal(new DataGridCell(1, 1), p.Grid().CurrentCell);
		}
	}

	[Fact]
	public void NextTurnSavesTheSideAndGoesToTheNextOneThenWraps()
	{
		using (Parlor p = new Parlor(true))
		{
			p.Start();
			p.Keypad("101E");
			p.Click("buttonNextTurn");
			Assert.Equal(1, p.Model().getSelectedSide());
			// Side 1 of the default 2-by-4 parlor begins at stall 5, after side 0's four stalls.
			Assert.Equal("5", ((StallTurn)p.Model()[0]).Stall);
			// Next Turn wrote side 0 to Turn0.cache before moving on.
			Assert.Equal("101", new Turn(Turn.GetFiles("Turn0.cache")[0]).cows[0]);
			p.Click("buttonNextTurn");
			Assert.Equal(0, p.Model().getSelectedSide());
			// Wrapping back to side 0 reloads the cow entered there earlier.
			Assert.Equal("101", ((StallTurn)p.Model()[0]).Cow);
		}
	}

	[Fact]
	public void InsertAndDeleteShiftTheSelectedColumn()
	{
		using (Parlor p = new Parlor(true))
		{
			p.Start();
			p.Keypad("101E103E104E");
			// With 101, 103 and 104 in rows 0 to 2, Insert at row 1 pushes 103 and 104 down into
			// the blank last stall. Delete at row 1 then pulls them back up and blanks the last
			// stall.
			p.Grid().CurrentCell = new DataGridCell(1, 1);
			p.Click("menuItemInsert");
			Assert.Equal(new string[] { "101", "", "103", "104" }, p.Cows(0));
			p.Click("menuItemDelete");
			Assert.Equal(new string[] { "101", "103", "104", "" }, p.Cows(0));
		}
	}

	[Fact]
	public void PostTurnGoesToThePostedTabWithSamplePenAndMilking()
	{
		using (Parlor p = new Parlor(true))
		{
			// Each of the post dialog's three buttons opens a keypad prompt with one of these
			// titles. The Milking Number queue gives "1" to the prompt at startup and "2" to the
			// post.
			p.Type("Starting Sample", "100");
			p.Type("Pen", "5");
			p.Type("Milking Number", "1", "2");
			// Only the confirmation starting "Are you sure" is answered Yes, which lets the post
			// go ahead.
			p.answer = (caption, text) => text.StartsWith("Are you sure") ? DialogResult.Yes : DialogResult.OK;
			p.onDialog = f => {
				if (!(f is PostTurnForm)) return false;
				foreach (string b in new string[] { "buttonStartingSample", "buttonPenAssignment", "buttonMilkingNumber" })
					((Button)Ui.Get(f, b)).PerformClick();
				Ui.Shot("post-dialog");
				Ui.Press(f, "Post Turn");
				return true;
			};
			p.Start();
			p.Keypad("101E103E");
			p.Grid().CurrentCell = new DataGridCell(0, 2);
			// In weight column 2, 245 and 200 give 24.5 and 20.0 in rows 0 and 1.
			p.Keypad("245E200E");
			p.Click("buttonPostTurn");
			Assert.Single(Turn.getPostedList());
			Assert.Equal(1, ((ICollection)((DataGrid)Ui.Get(p.form, "dataGridPosted")).DataSource).Count);
			Turn posted = new Turn(Turn.getPostedFiles()[0].FullName);
			Assert.Equal(new object[] { "101", "103", "", "" }, posted.cows.ToArray());
			// Samples are numbered from the starting sample of 100 over the entered cows only: 101
			// gets 100, 103 gets 101, and the empty stalls get none. That leaves 102 as the next
			// sample.
			Assert.Equal(new object[] { "100", "101", "", "" }, posted.samples.ToArray());
			// The pen is applied to every stall, including the empty last one.
			Assert.Equal(new object[] { "5", "2" }, new object[] { posted.pens[3], posted.milkings[0] });
			Assert.Equal(new string[] { "102", "5" }, new string[] { Turn.getNextSample(), Turn.getLastPen() });
			// After the post, the window moves to side 1, and side 0 has been cleared.
			Assert.Equal(1, p.Model().getSelectedSide());
			Assert.Equal(new string[] { "", "", "", "" }, p.Cows(0));
		}
	}

	[Fact]
	public void ZapActiveTurnThenUnzapAndDeleteFromTheZappedTab()
	{
		using (Parlor p = new Parlor(true))
		{
			// The handler captures button, so one tap on the zapped row can answer Unzap and a
			// later tap can answer Delete.
			string button = "Unzap";
			p.answer = (caption, text) => caption == "Zap Active Turn" ? DialogResult.Yes : DialogResult.OK;
			p.onDialog = f => {
				if (!(f is PostedTurnForm)) return false;
				Ui.Shot("zapped-turn");
				Ui.Press(f, button);
				return true;
			};
			p.Start();
			p.Keypad("101E");
			p.Click("menuItemZapTurn");
			// Zapping clears side 0 and adds exactly one row to the Zapped tab.
			Assert.True(p.Pump(() => p.Cows(0)[0] == "" && ((ICollection)((DataGrid)Ui.Get(p.form, "dataGridZapped")).DataSource).Count == 1), "zapped");
			// Handler passes a null sender, and the grid's current row 0 is the zapped turn.
			p.Handler("dataGridZap_Click");
			Assert.Equal("101", p.Cows(0)[0]);
			button = "Delete";
			// After the unzap, the zapped row is still there for this second tap, which deletes
			// its file and empties the tab.
			p.Handler("dataGridZap_Click");
			Assert.Empty(Turn.getZappedFiles());
			Assert.Equal(0, ((ICollection)((DataGrid)Ui.Get(p.form, "dataGridZapped")).DataSource).Count);
		}
	}

	[Fact]
	public void EditingAPostedTurnRewritesItAndKeepsItsMilking()
	{
		using (Parlor p = new Parlor(true))
		{
			// A one-side, two-stall turn with milking 3 is posted before the window starts, so it
			// already shows on the Posted tab.
			MilkTestModel m = new MilkTestModel(1, 2);
			m.getStallTurn(0, 0).Cow = "101";
			m.getStallTurn(0, 0).Weight = "24.5";
			m.milking = 3;
			new Turn(m, 0).post();
			p.onDialog = f => {
				if (!(f is PostedTurnForm)) return false;
				DataGrid grid = (DataGrid)Ui.Get(f, "dataGridTurn");
				// In the posted turn's grid, column 4 holds the pen, so the 7 typed next lands in
				// pens[0].
				grid.CurrentCell = new DataGridCell(0, 4);
				// Keys runs inside the dialog handler on the UI thread and pumps events itself, so
				// the key reaches the grid before Done is pressed.
				p.Keys("7");
				Ui.Shot("edit-turn");
				Ui.Press(f, "Done");
				return true;
			};
			p.Start();
			p.Handler("dataGridPosted_Click");
			Turn edited = new Turn(Turn.getPostedFiles()[0].FullName);
			// The rewritten file keeps the cow, the weight and milking 3 from the original post,
			// with only the pen changed.
			Assert.Equal(new object[] { "101", "24.5", "7", "3" }, new object[] { edited.cows[0], edited.testWeights[0], edited.pens[0], edited.milkings[0] });
		}
	}

	[Fact]
	public void HerdTabShowsTheSavedMasterList()
	{
		using (Parlor p = new Parlor(true))
		{
			p.Start();
			TabControl tabs = (TabControl)Ui.Get(p.form, "tabControl1");
			tabs.SelectedTab = (TabPage)Ui.Get(p.form, "tabPageHerd");
			Ui.Shot("herd-tab");
			DataGrid herd = (DataGrid)Ui.Get(p.form, "dataGridHerd");
			Assert.Equal(4, ((ICollection)herd.DataSource).Count);
			Assert.Equal(new object[] { "1", "3", "102", "True" }, new object[] { herd[1, 0].ToString(), herd[1, 1].ToString(), herd[1, 2].ToString(), herd[1, 3].ToString() });
		}
	}

	[Fact]
	public void ErrorsTabListsTheCowsTheGridQueried()
	{
		using (Parlor p = new Parlor(true))
		{
			// With every box answered No, cow 999 is not added, but it is still listed as an
			// error.
			p.answer = (caption, text) => DialogResult.No;
			p.Start();
			p.Keypad("999E");
			TabControl tabs = (TabControl)Ui.Get(p.form, "tabControl1");
			tabs.SelectedTab = (TabPage)Ui.Get(p.form, "tabErrors");
			Ui.Shot("errors-tab");
			DataGrid errors = (DataGrid)Ui.Get(p.form, "dataGridErrors");
			Assert.Equal(new string[] { "999", "Not in Herd (Not Added)" }, new string[] { errors[0, 0].ToString(), errors[0, 1].ToString() });
		}
	}

	[Fact]
	public void AboutShowsTheHerdAndItsRefreshDate()
	{
		using (Parlor p = new Parlor(true))
		{
			List<string> rows = new List<string>();
			p.onDialog = f => {
				if (!(f is AboutForm)) return false;
				DataGrid sd = (DataGrid)Ui.Get(f, "dataGridSDCard");
				// The first two rows of the card grid are recorded as name=value.
				for (int i = 0; i < 2; i++) rows.Add(sd[i, 0] + "=" + sd[i, 1]);
				Ui.Shot("about");
				Ui.Press(f, "OK");
				return true;
			};
			p.Start();
			p.Click("menuItemAbout");
			// The refresh value is compared with today's date in MM/dd/yy.
			Assert.Equal(new string[] { "Refresh=" + DateTime.Now.ToString("MM/dd/yy"), "Herd=H1" }, rows.ToArray());
		}
	}

	[Fact]
	public void UnfinishedTurnsAreRestoredAfterARestart()
	{
		// A card folder named differently from the default checks that turn files still resolve
		// through STORAGE_CARD_DIR.
		using (Parlor p = new Parlor(true, "Storage.Card"))
		{
			p.Start();
			p.Keypad("101E");
			p.Click("buttonNextTurn");
			p.Keypad("103E");
			string backup = Path.Combine(p.card + CowCardAxim.NativeMethods.programFolder(), "Tests.dll");
			File.Move(backup, backup + ".tmp");	// a backup of it cut off before its last step
			// Restart closes the window the way a user does and opens a new one on the same
			// folders. Both sides' cows come back, and the backup is written out again.
			p.Restart();
			Assert.Equal("101", p.Model().getStallTurn(0, 0).Cow);
			Assert.Equal("103", p.Model().getStallTurn(1, 0).Cow);
			Assert.True(File.Exists(backup), "backed up again");
		}
	}

	[Fact]
	public void TwoPostsInOneSecondAreBothKeptAndOnlyDeliveredOnesAreArchived()
	{
		using (Parlor p = new Parlor(true))
		{
			MilkTestModel m = new MilkTestModel(1, 1);
			m.getStallTurn(0, 0).Cow = "101";
			new Turn(m, 0).post();
			// Two posts of the same model in quick succession must give two posted files, not one
			// overwriting the other.
			new Turn(m, 0).post();
			FileInfo[] posted = Turn.getPostedFiles();
			Assert.Equal(2, posted.Length);
			// Marking a file delivered gives it a .dlv extension and removes it from the posted
			// list. Only that delivered file is offered for archiving, and the undelivered post
			// stays posted.
			Turn.markAsDelivered(posted[0]);
			List<string> archived = new List<string>();
			foreach (FileInfo f in Turn.getFilesToArchive()) archived.Add(f.Name);
			Assert.Contains(Path.ChangeExtension(posted[0].Name, ".dlv"), archived);
			Assert.DoesNotContain(posted[1].Name, archived);
			Assert.Single(Turn.getPostedFiles());
		}
	}

	[Fact]
	public void TheLegacyHerdIsOfferedOnlyWhenTheCardHoldsItsData()
	{
		using (Parlor p = new Parlor(true))
		{
			// With the herdcode cleared, a cached turn alone does not add the legacy herd, so only
			// Parlor's H1 is listed.
			Turn.setHerdcode(null);
			new Turn(new MilkTestModel(1, 1), 0).write("Turn0.cache");
			Assert.Equal(new string[] { "H1" }, Turn.getHerds());
			// Writing a master list while no herd is set is what makes the legacy herd appear.
			Turn.writeMasterList(new ArrayList(new Cow[] { new Cow(1, false, 1, 1, 0, 0, 0) }));
			Assert.Equal(new string[] { "H1", Turn.LEGACY_HERD }, Turn.getHerds());
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");	// a comma for decimals
			try
			{
				// Under a culture that writes decimals with a comma, the row must still split into
				// the right columns. Reading back 24.5 and Flagged false shows that the weight did
				// not spill into the next field.
				Turn.writeMasterList(new ArrayList(new Cow[] { new Cow(1, false, 1, 1, 0, 24.5, 0) }));
				// Index 1 is the first cow after the header line.
				Cow back = new Cow(File.ReadAllLines(Turn.getMasterList().FullName)[1]);
				Assert.Equal(new object[] { 24.5, false }, new object[] { back.LastWeight, back.Flagged });
			}
			finally { Thread.CurrentThread.CurrentCulture = culture; }
		}
	}

	[Fact]
	public void MainSaysTheTrialHasEndedAndExits()
	{
		using (Parlor p = new Parlor(false))
		{
			// The instance is cleared first, so the null check afterwards shows that Main returned
			// without leaving a window behind.
			Form1.instance = null;
			// Main is private and static, so it is called by reflection. In these empty temp
			// folders it reports the PT305 message.
			typeof(Form1).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			Assert.True(p.Seen("PT305|Your trial has ended."));
			Assert.Null(Form1.instance);
		}
	}
}

/// <summary>
/// A PocketTester window (new Form1()) on temp folders, and a watcher that answers its modal
/// dialogs on their own threads: message boxes by answer (recorded in seen as "caption|text"),
/// other dialogs by onDialog, else keypad prompts with the keys queued in typed (milking 1 by
/// default), else OK.
/// </summary>
sealed class Parlor : IDisposable
{
	/// <summary>
	/// card and docs both sit under root, which Dispose deletes.
	/// </summary>
	public string root, card, docs;
	public Form1 form;
	/// <summary>
	/// The watcher thread adds to seen and the test thread reads it, so both take its lock.
	/// </summary>
	public List<string> seen = new List<string>();
	/// <summary>
	/// Questions containing "retry?" get No, so a failed action is not repeated during a test. All
	/// other boxes get OK.
	/// </summary>
	public Func<string, string, DialogResult> answer = (caption, text) => text.Contains("retry?") ? DialogResult.No : DialogResult.OK;
	/// <summary>
	/// Returning true means the handler dealt with the form. Returning false lets the watcher use
	/// the typed queues or OK.
	/// </summary>
	public Func<Form, bool> onDialog = f => false;
	/// <summary>
	/// The key is the prompt's title, and each queued entry is used up by one prompt.
	/// </summary>
	public Dictionary<string, Queue<string>> typed = new Dictionary<string, Queue<string>>();
	/// <summary>
	/// volatile lets the watcher loop see stop set by the thread running Dispose.
	/// </summary>
	volatile bool stop;
	Thread watcher;

	/// <param name="setUp">a setup.ini (2 sides of 4 stalls) and herd folder H1 with cows 101-104, 102 dry</param>
	public Parlor(bool setUp, string cardName = "Storage Card")
	{
		root = Path.Combine(Path.GetTempPath(), "pt3-" + Guid.NewGuid().ToString("N"));
		card = Path.Combine(root, cardName);
		docs = Path.Combine(root, "My Documents");
		Directory.CreateDirectory(docs);
		Environment.SetEnvironmentVariable("STORAGE_CARD_DIR", card);
		Environment.SetEnvironmentVariable("MY_DOCUMENTS_DIR", docs);
		// The herd server port is set to 9, since no herd server runs in these tests.
		Environment.SetEnvironmentVariable("HERD_SERVER_PORT", "9");
		// Turn.herdcode is static, so a herd left by an earlier test would otherwise carry over.
		Turn.herdcode = null;
		// This default queue answers the startup milking number prompt with 1. A later call to
		// Type for the same title replaces it.
		Type("Milking Number", "1");
		if (setUp)
		{
			// persistSetupValues on a new SetupForm saves its default values, which these tests
			// use as 2 sides of 4 stalls.
			new SetupForm(new MilkTestModel(), new MilkGrid()).persistSetupValues();
			MasterList("H1", "101,1,2,False,0,30,0", "102,1,3,True,0,0,0", "103,2,1,False,0,25,0", "104,2,2,False,0,20,0");
		}
		// The thread is a background thread, so it cannot keep the test process alive.
		watcher = new Thread(watch);
		watcher.IsBackground = true;
		watcher.Start();
	}

	public void MasterList(string herd, params string[] cows)
	{
		Turn.setHerdcode(herd);
		// The header is written first, replacing any earlier list, and the cow lines given are
		// appended after it.
		File.WriteAllLines(Turn.getMasterList().FullName, new string[] { "id,pen,lact,dry,eids,lastWeight,flag" });
		File.AppendAllLines(Turn.getMasterList().FullName, cows);
	}

	public void Type(string title, params string[] entries)
	{
		typed[title] = new Queue<string>(entries);
	}

	public void Open()
	{
		form = new Form1();
		form.Show();
	}

	/// <summary>Opens the window and waits for the herd and milking number, testing tab ready.</summary>
	public void Start()
	{
		Open();
		// The Post Turn button becomes enabled once the herd and milking are chosen, which marks
		// the end of startup.
		Assert.True(Pump(() => ((Button)Ui.Get(form, "buttonPostTurn")).Enabled), "started");
	}

	public bool Seen(string start)
	{
		// Matching is by substring over "caption|text", so a test can check a caption with
		// "Caption|" or just part of a text.
		lock (seen) return seen.Exists(s => s.Contains(start));
	}

	/// <summary>Runs the UI until the condition holds (true) or 20 s pass (false).</summary>
	public bool Pump(Func<bool> until)
	{
		return Ui.Pump(until, 20);
	}

	public MilkTestModel Model()
	{
		return (MilkTestModel)Ui.Get(form, "milkTestingModel");
	}

	public string[] Cows(int side)
	{
		// The stall count comes from the model, so it follows any change made in setup.
		string[] cows = new string[Model().getNumberStalls()];
		for (int i = 0; i < cows.Length; i++) cows[i] = Model().getStallTurn(side, i).Cow;
		return cows;
	}

	/// <summary>Calls a handler of the window (a tap on a grid row: its current cell is row 0).</summary>
	public void Handler(string name)
	{
		// Handlers take (sender, EventArgs). The sender is null here.
		typeof(Form1).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
		// DoEvents lets messages posted by the handler run before the test goes on.
		Application.DoEvents();
	}

	/// <summary>Closes the window as a user would and opens it again on the same folders.</summary>
	public void Restart()
	{
		// Close, unlike Dispose, runs the window's own closing handling. Start then waits for the
		// new window to be ready.
		form.Close();
		Assert.True(Pump(() => form.IsDisposed), "closed");
		Start();
	}

	public MilkGrid Grid()
	{
		return (MilkGrid)Ui.Get(form, "dataGridTesting");
	}

	/// <summary>Clicks a button or menu item of the window by its field name.</summary>
	public void Click(string name)
	{
		object c = Ui.Get(form, name);
		// Menu items and buttons have no common PerformClick, so each is cast to its own type.
		if (c is MenuItem) ((MenuItem)c).PerformClick();
		else ((Button)c).PerformClick();
		Application.DoEvents();
	}

	/// <summary>Presses the window's keypad buttons, one per character: digits, '.', E(NT), C(LR), D(EL).</summary>
	public void Keypad(string keys)
	{
		foreach (char k in keys)
			Click("buttonVK_" + (k == '.' ? "DOT" : k == 'E' ? "ENTER" : k == 'C' ? "CLEAR" : k == 'D' ? "BS" : "0" + k));
	}

	/// <summary>Types on the keyboard: key down and up to the focused window, as X delivers keys.</summary>
	public void Keys(string keys)
	{
		// XplatUI and Msg are internal to the System.Windows.Forms assembly, so they are looked up
		// by name and called by reflection.
		Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
		Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
		BindingFlags all = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
		MethodInfo post = xplat.GetMethod("PostMessage", all, null, new Type[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
		foreach (char k in keys)
		{
			// Focus is read again for each key, because entering a value can move it to another
			// control.
			IntPtr focus = (IntPtr)xplat.GetMethod("GetFocus", all).Invoke(null, null);
			// The codes of the digits '0' to '9' are the same as their virtual-key codes, 0x30 to
			// 0x39. 0xBE is the virtual-key code of the period key.
			IntPtr vk = (IntPtr)(k == '.' ? 0xBE : k);
			// 0x100 and 0x101 are the Windows key-down and key-up message numbers.
			post.Invoke(null, new object[] { focus, Enum.ToObject(msg, 0x100), vk, IntPtr.Zero });
			post.Invoke(null, new object[] { focus, Enum.ToObject(msg, 0x101), vk, IntPtr.Zero });
			// Several rounds of DoEvents let both posted messages be handled before the next key
			// is posted.
			for (int i = 0; i < 5; i++) Application.DoEvents();
		}
	}

	public static void Set(Form f, string textBox, string text)
	{
		((TextBox)Ui.Get(f, textBox)).Text = text;
	}

	void watch()
	{
		// The message box form and its text field are non-public, so they are found by reflection
		// to record what each box says.
		Type boxType = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
		FieldInfo boxText = boxType.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
		Dictionary<Form, DateTime> answered = new Dictionary<Form, DateTime>(); // answered at, re-answered after 10 s
		while (!stop)
		{
			// The watcher polls for new dialogs every 50 ms.
			Thread.Sleep(50);
			Form[] open = Ui.OpenForms();
			if (open == null) continue;
			foreach (Form f in open)
			{
				// Only modal, visible forms that have a handle and are not already in answered get
				// an answer.
				if (f == null || !f.Modal || !f.Visible || !f.IsHandleCreated || answered.ContainsKey(f)) continue;
				// The form is recorded before the answer is queued, so the next poll does not
				// queue a second answer for it.
				answered[f] = DateTime.Now;
				Form form = f;
				try
				{
					// BeginInvoke runs the answer on the form's UI thread without making the
					// watcher wait.
					form.BeginInvoke((MethodInvoker)delegate {
						if (boxType.IsInstanceOfType(form))
						{
							string text = (string)boxText.GetValue(form);
							lock (seen) seen.Add(form.Text + "|" + text);
							// Setting DialogResult on a modal form ends its ShowDialog with that
							// result.
							form.DialogResult = answer(form.Text, text);
						}
						else if (!onDialog(form))
						{
							// A queued keypad entry is pressed one button per character and then
							// Ent. For example, "100" gives "1", "0", "0", "Ent".
							if (form is InitIdForm && typed.ContainsKey(form.Text) && typed[form.Text].Count > 0)
							{
								foreach (char k in typed[form.Text].Dequeue())
									Ui.Press(form, k.ToString());
								Ui.Press(form, "Ent");
							}
							else form.DialogResult = DialogResult.OK;
						}
					});
				}
				catch (Exception) { answered.Remove(form); }
			}
			// The keys are copied because entries are removed during the loop. A dialog still
			// showing after 10 s is dropped from the dictionary and answered again.
			foreach (Form f in new List<Form>(answered.Keys))
				if (f.IsDisposed || !f.Visible || answered[f] < DateTime.Now.AddSeconds(-10)) answered.Remove(f);
		}
	}

	public void Dispose()
	{
		// During teardown every message box is answered No.
		answer = (caption, text) => DialogResult.No;
		try
		{
			if (form != null && !form.IsDisposed)
			{
				form.Close();
				// If the window has not closed by the time the wait ends, it is disposed directly.
				Pump(() => form.IsDisposed);
				if (!form.IsDisposed) form.Dispose();
			}
		}
		finally
		{
			// stop is set in the finally block, so the watcher ends even if closing the window
			// throws.
			stop = true;
			watcher.Join();		// its last round must not answer the next test's dialogs
			Environment.SetEnvironmentVariable("STORAGE_CARD_DIR", null);
			Environment.SetEnvironmentVariable("MY_DOCUMENTS_DIR", null);
			Environment.SetEnvironmentVariable("HERD_SERVER_PORT", null);
			try { Directory.Delete(root, true); } catch (Exception) { }
		}
	}
}
