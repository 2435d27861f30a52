/*
 * The main window. On construction it seeds the setup properties, overlays them with Settings.txt,
 * asks for a herd and builds the CowCard that every menu handler works on. On close it stops the
 * RFID reader and writes the settings back. Cow ids placed in cowCard.queue are drained by the
 * public workQueue, which loads each cow's record from the herd and shows either a pen check or
 * her card. Most handlers first check haveHerd or haveCow, then open a modal form and dispose of
 * it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Translation;

namespace CowCardAxim
{
	/// <summary>
	/// CowCard's start: the settings, the herd, the cow card, and a menu that opens every job.
	/// The settings live in Settings.txt in the data folder, one "name=value" a line:
	/// ServerAddress, RFIDPort and the setupProperties (LongTimeouts, PenMask, RefreshControls).
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		public static MainForm instance;
		/// <summary>
		/// setupProperties holds the three names the constructor seeds. loadSettings uses the type
		/// of each seeded value (bool or int) to parse the file's value, so a name that was not
		/// seeded first is ignored when read.
		/// </summary>
		public static Hashtable setupProperties = new Hashtable();
		/// <summary>
		/// This may also hold the word USB, which getServerUrl resolves on every call.
		/// </summary>
		public static string serverAddress = NativeMethods.getUSBServerAddress();
		public static string rfidPort = "COM8:";
		static string settingsFile;

		public CowCard cowCard;
		ValidatePenDialog penDialog = new ValidatePenDialog();
		/// <summary>
		/// working guards workQueue against re-entry. The modal dialogs in showCow pump messages,
		/// so workQueue can be called again while it is still draining the queue.
		/// </summary>
		bool working;

		private MainMenu mainMenu1;
		private MenuItem menuItemHerd, menuItemCow, menuItemBatch;
		private MenuItem menuItemRefresh, menuItemSelectHerd, menuItemTestNetwork, menuItemAbout, menuItemExit;
		private MenuItem menuItemCowId, menuItemPenCheck, menuItemEvent, menuItemAbort, menuItemPrev, menuItemCalf, menuItemRFID;
		private MenuItem menuItemBreedingGrid, menuItemBatchBred, menuItemCommands, menuItemExpert, menuItemAdd;
		private MenuItem menuItemPending, menuItemZap;
		private Label labelHerd;
		private Label labelCow;
		private Button buttonCowId;

		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}

		public MainForm()
		{
			instance = this;
			// The defaults must exist before loadSettings runs, because it parses a setting only
			// when its name already has a bool or int value here.
			setupProperties["LongTimeouts"] = false;
			setupProperties["PenMask"] = 0;
			setupProperties["RefreshControls"] = false;
			loadSettings();
			Services.herd = HerdSelectorForm.chooseHerd(Services.dirName, false);
			CowCard card = new CowCard();
			card.herd = Services.herd;		// read before cowCard is set, since Services.herd then reads cowCard.herd
			cowCard = card;
			// The controls are created only here, and showHerd writes into these labels, so it
			// must come after.
			InitializeComponent();
			showHerd();
		}

		public CowCard getCowCard()
		{
			return cowCard;
		}

		static void loadSettings()
		{
			settingsFile = Path.Combine(Services.dirName, "Settings.txt");
			if (!File.Exists(settingsFile))
				return;
			// Each line splits at its first '=', so a value may itself contain '='; lines without
			// one are skipped. For example, "PenMask=3" becomes the int 3. A malformed bool or int
			// makes Parse throw out of the constructor.
			foreach (string line in File.ReadAllLines(settingsFile))
			{
				int eq = line.IndexOf('=');
				if (eq < 0)
					continue;
				string name = line.Substring(0, eq).Trim();
				string value = line.Substring(eq + 1).Trim();
				if (name.Equals("ServerAddress"))
					serverAddress = value;
				else if (name.Equals("RFIDPort"))
					rfidPort = value;
				else if (setupProperties[name] is bool)
					setupProperties[name] = Boolean.Parse(value);
				else if (setupProperties[name] is int)
					setupProperties[name] = Int32.Parse(value);
			}
		}

		static void saveSettings()
		{
			// settingsFile is set by loadSettings, which the constructor always runs before this
			// can be reached.
			Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
			StreamWriter sw = new StreamWriter(settingsFile);
			try
			{
				sw.WriteLine("ServerAddress=" + serverAddress);
				sw.WriteLine("RFIDPort=" + rfidPort);
				// Only the three seeded properties are written, in a fixed order; any other key in
				// setupProperties is not saved.
				foreach (string name in new string[] {"LongTimeouts", "PenMask", "RefreshControls"})
					sw.WriteLine(name + "=" + setupProperties[name]);
			}
			finally
			{
				sw.Close();
			}
		}

		/// <summary>
		/// The herd server's XML-RPC address; "USB" is the PC the device is docked to.
		/// </summary>
		public static string getServerUrl()
		{
			// The word USB is resolved again on each call, so a changed USB_SERVER_ADDRESS takes
			// effect without editing the setting.
			return TestNetworkForm.getServerUrl(serverAddress.Equals("USB") ? NativeMethods.getUSBServerAddress() : serverAddress, "/RPC2");
		}

		void showHerd()
		{
			// A refresh time of zero ticks leaves out the Refreshed line.
			Herd herd = cowCard.herd;
			if (herd == null)
				labelHerd.Text = Translator.XL2("No herd: use Herd > Refresh Herd");
			else
				labelHerd.Text = Translator.XL2("Herd") + " " + herd.overhead.herdId + " " + herd.overhead.dairyName +
					(herd.overhead.refreshTimestamp.Ticks == 0 ? "" :
					"\r\n" + Translator.XL2("Refreshed") + " " + herd.overhead.refreshTimestamp.ToString("g"));
			labelCow.Text = (cowCard.cowRecord == null) ? "" :
				Translator.XL2("Cow") + " " + cowCard.cowRecord.id + "  " + Translator.XL2("Pen") + " " +
				cowCard.cowRecord.getItemAsString(Overhead.NPEN);
		}

		bool haveHerd()
		{
			if (cowCard.herd == null)
				MsgBox.Show(Translator.XL2("No herd: refresh it first"), Translator.XL2("Herd"));
			return cowCard.herd != null;
		}

		bool haveCow()
		{
			// haveHerd shows its own message, so this one appears only when a herd exists but no
			// cow is entered. The user sees at most one message.
			if (haveHerd() && cowCard.cowRecord == null)
				MsgBox.Show(Translator.XL2("Enter a cow first"), Translator.XL2("Cow"));
			return cowCard.herd != null && cowCard.cowRecord != null;
		}

		/// <summary>
		/// Shows the cows of the queue one after another: a pen check when Pen Check is on,
		/// otherwise her card. A scan that arrives meanwhile waits its turn.
		/// </summary>
		public void workQueue()
		{
			if (working)
				return;
			working = true;
			try
			{
				// Dequeuing one at a time picks up cows added while a dialog is open, in the order
				// they arrived.
				while (cowCard.queue.Count > 0)
					showCow((QueuedCow) cowCard.queue.Dequeue());
			}
			finally
			{
				working = false;
			}
		}

		void showCow(QueuedCow qc)
		{
			try
			{
				// When this throws a CowCacheException, the current cow is cleared and the message
				// shown. Only that cow is skipped; the loop in workQueue goes on with the rest.
				cowCard.cowRecord = cowCard.herd.getCow(qc.id.ToString());
			}
			catch (CowCacheException e)
			{
				cowCard.cowRecord = null;
				showHerd();
				MsgBox.Show(e.Message, Translator.XL2("Cow"));
				return;
			}
			showHerd();
			// In pen check mode the card is not shown, and the pen dialog appears only when
			// validate returns false.
			if (menuItemPenCheck.Checked)
			{
				if (!penDialog.validate(cowCard))
					penDialog.ShowDialog();
				return;
			}
			ViewCowForm vcf = new ViewCowForm();
			vcf.setCow(cowCard.cowRecord, cowCard.herd.overhead.entryEventsList);
			vcf.setButtonsText("Exit", "");
			vcf.ShowDialog();
			vcf.Dispose();
		}

		private void buttonCowId_Click(object sender, EventArgs e)
		{
			if (!haveHerd())
				return;
			string id = cowCard.getPromptedId();
			// An empty id means the prompt produced nothing, so nothing is queued.
			if (id.Equals(""))
				return;
			cowCard.queue.Enqueue(new QueuedCow(id, false));
			workQueue();
		}

		private void menuItemRefresh_Click(object sender, EventArgs e)
		{
			if (cowCard.herd != null)
			{
				DirectoryInfo lists = new DirectoryInfo(Path.Combine(Services.dirName,
					Path.Combine(cowCard.herd.overhead.herdId, "Lists")));
				// When *.WRK files exist in the herd's Lists folder, the commands form is shown
				// first, and cancelling it skips the refresh.
				ArrayList notPosted = new ArrayList(lists.Exists ? lists.GetFiles("*.WRK") : new FileInfo[0]);
				if (notPosted.Count > 0)
				{
					CommandsForm cf = new CommandsForm(true);
					cf.setCommands(notPosted);
					cf.ShowDialog();
					bool cancelled = cf.cancelled;
					cf.Dispose();
					if (cancelled)
						return;
				}
			}
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// On failure Services.herd and the current cow stay as they were; only a
				// successful refresh clears the cow.
				Services.herd = Herd.refresh(getServerUrl());
				cowCard.cowRecord = null;
			}
			catch (Exception ex)
			{
				MsgBox.Show(Translator.XL2("Refresh failed") + ": " + ex.Message + "\r\n" + getServerUrl(),
					Translator.XL2("Refresh Herd"));
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
			showHerd();
		}

		private void menuItemSelectHerd_Click(object sender, EventArgs e)
		{
			Herd herd = HerdSelectorForm.chooseHerd(Services.dirName, true);
			if (herd == null)
				return;
			Services.herd = herd;
			cowCard.cowRecord = null;
			// Any open command list is dropped along with the old herd.
			EntryForm.todoList = null;
			showHerd();
		}

		private void menuItemTestNetwork_Click(object sender, EventArgs e)
		{
			TestNetworkForm form = new TestNetworkForm();
			form.setServerAddress(serverAddress);
			form.ShowDialog();
			form.Dispose();
		}

		private void menuItemAbout_Click(object sender, EventArgs e)
		{
			AboutForm form = new AboutForm();
			form.ShowDialog();
			form.Dispose();
		}

		private void menuItemExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void menuItemPenCheck_Click(object sender, EventArgs e)
		{
			// Turning the check on needs a herd; turning it off never does.
			if (!menuItemPenCheck.Checked && !haveHerd())
				return;
			menuItemPenCheck.Checked = !menuItemPenCheck.Checked;
			if (!menuItemPenCheck.Checked)
				return;
			// the pens the herd's cows are in, each with its number of cows
			SortedList pens = new SortedList();
			foreach (CowRecord cow in cowCard.getCows())
			{
				int pen = cow.getItemAsNumber(Overhead.NPEN);
				// pens maps each pen number to its cow count, sorted by pen. Cows in pens 3, 1 and
				// 3 give {1:1, 3:2}, which become the labels "1 cows" and "2 cows".
				pens[pen] = (pens.ContainsKey(pen) ? (int) pens[pen] : 0) + 1;
			}
			ArrayList labels = new ArrayList();
			foreach (int count in pens.Values)
				labels.Add(count + " " + Translator.XL2("cows"));
			// Keys and labels come from the same SortedList in the same order, so labels[i]
			// belongs to the i-th pen.
			penDialog.setPens(new ArrayList(pens.Keys), labels, true);
		}

		private void menuItemEvent_Click(object sender, EventArgs e)
		{
			if (!haveCow())
				return;
			EntryForm form = new EntryForm(cowCard.cowRecord);
			form.ShowDialog();
			form.Dispose();
		}

		private void menuItemAbort_Click(object sender, EventArgs e)
		{
			if (!haveCow())
				return;
			EntryForm.enter(cowCard.cowRecord, "ABORT");
		}

		private void menuItemPrev_Click(object sender, EventArgs e)
		{
			if (!haveCow())
				return;
			EntryForm.enter(cowCard.cowRecord, "PREV");
		}

		private void menuItemCalf_Click(object sender, EventArgs e)
		{
			if (!haveCow())
				return;
			EntryForm.enter(cowCard.cowRecord, "FRESH");
		}

		private void menuItemRFID_Click(object sender, EventArgs e)
		{
			try
			{
				cowCard.enableRFID();
			}
			catch (Exception ex)
			{
				MsgBox.Show(ex.Message, Translator.XL2("Warning"));
			}
		}

		private void menuItemBreedingGrid_Click(object sender, EventArgs e)
		{
			if (!haveHerd())
				return;
			BreedingGridForm form = new BreedingGridForm();
			form.Herd = cowCard.herd;
			form.setPlayCowFoundSound(true);
			form.ShowDialog();
			form.Dispose();
		}

		private void menuItemBatchBred_Click(object sender, EventArgs e)
		{
			if (!haveHerd())
				return;
			BatchBredEventsForm form = new BatchBredEventsForm();
			form.putHerd(cowCard.herd);
			form.ShowDialog();
			form.Dispose();
		}

		private void menuItemCommands_Click(object sender, EventArgs e)
		{
			if (!haveHerd())
				return;
			DirectoryInfo lists = new DirectoryInfo(Path.Combine(Services.dirName,
				Path.Combine(cowCard.herd.overhead.herdId, "Lists")));
			ArrayList files = new ArrayList();
			if (lists.Exists)
				foreach (string pattern in new string[] {"*.XML", "*.WRK", "*.PST"})
					files.AddRange(lists.GetFiles(pattern));
			CommandsForm form = new CommandsForm(false);
			form.setCommands(files);
			form.ShowDialog();
			// a list posted or deleted there is no longer open
			if (EntryForm.todoListPath != null && !File.Exists(EntryForm.todoListPath))
				EntryForm.todoList = null;
			// The choice is read after the dialog closes; an empty string means no command was
			// selected.
			if (!form.cancelled && !form.getSelectedCommand().Equals(""))
				EntryForm.openList(form.getSelectedCommand());
			form.Dispose();
		}

		private void menuItemExpert_Click(object sender, EventArgs e)
		{
			batchCommand(true);
		}

		private void menuItemAdd_Click(object sender, EventArgs e)
		{
			batchCommand(false);
		}

		/// <summary>Picks an expert or an add command, then its value, and stores the batch line.</summary>
		private void batchCommand(bool expert)
		{
			if (!haveHerd())
				return;
			ExpertBatchCommandList form = new ExpertBatchCommandList();
			if (expert) form.setExpertCommands(cowCard.herd.overhead);
			else form.setAddCommands(cowCard.herd.overhead);
			form.ShowDialog();
			if (!form.canceled)
			{
				InitBatchItemForm valueForm = new InitBatchItemForm(cowCard.herd);
				EntryForm.storeCommand(form.getCommand(), valueForm);
				valueForm.Dispose();
			}
			form.Dispose();
		}

		private void menuItemPending_Click(object sender, EventArgs e)
		{
			if (!haveHerd())
				return;
			PendingUpdatesForm form = new PendingUpdatesForm();
			form.ShowDialog();
			form.Dispose();
		}

		private void menuItemZap_Click(object sender, EventArgs e)
		{
			if (!haveHerd())
				return;
			// Each transaction file gets its own dialog in turn, and only accepted ones are
			// rewritten to their own path.
			foreach (string path in Prevayler.Transaction.getTransactions())
			{
				NewTransactionForm form = new NewTransactionForm();
				form.setCowCard(cowCard);
				form.setList(Prevayler.Transaction.dePersistXmlFile(path));
				form.ShowDialog();
				if (form.accepted)
					Prevayler.Transaction.xmlEnvelopeRewrite(form.getList(), path);
				form.Dispose();
			}
		}

		/// <summary>
		/// Exit: the shutdown notice shows while the reader stops and the settings are saved.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			ShutDownForm sdf = new ShutDownForm();
			sdf.Show();
			Application.DoEvents();		// paints the notice
			cowCard.disableRFID();
			saveSettings();
			sdf.Close();
			sdf.Dispose();
		}

		private MenuItem item(MenuItem parent, string text, EventHandler click)
		{
			// Every menu text passes through the translator before it is shown.
			MenuItem mi = new MenuItem(Translator.XL2(text), click);
			parent.MenuItems.Add(mi);
			return mi;
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new MainMenu();
			this.menuItemHerd = new MenuItem(Translator.XL2("Herd"));
			this.menuItemCow = new MenuItem(Translator.XL2("Cow"));
			this.menuItemBatch = new MenuItem(Translator.XL2("Batch"));
			this.mainMenu1.MenuItems.Add(this.menuItemHerd);
			this.mainMenu1.MenuItems.Add(this.menuItemCow);
			this.mainMenu1.MenuItems.Add(this.menuItemBatch);
			this.menuItemRefresh = item(menuItemHerd, "Refresh Herd", new EventHandler(this.menuItemRefresh_Click));
			this.menuItemSelectHerd = item(menuItemHerd, "Select Herd", new EventHandler(this.menuItemSelectHerd_Click));
			this.menuItemTestNetwork = item(menuItemHerd, "Test Network", new EventHandler(this.menuItemTestNetwork_Click));
			this.menuItemAbout = item(menuItemHerd, "About", new EventHandler(this.menuItemAbout_Click));
			this.menuItemExit = item(menuItemHerd, "Exit", new EventHandler(this.menuItemExit_Click));
			this.menuItemCowId = item(menuItemCow, "Cow ID", new EventHandler(this.buttonCowId_Click));
			this.menuItemPenCheck = item(menuItemCow, "Pen Check", new EventHandler(this.menuItemPenCheck_Click));
			this.menuItemEvent = item(menuItemCow, "Enter Event", new EventHandler(this.menuItemEvent_Click));
			this.menuItemAbort = item(menuItemCow, "Abort", new EventHandler(this.menuItemAbort_Click));
			this.menuItemPrev = item(menuItemCow, "Prev/DCC", new EventHandler(this.menuItemPrev_Click));
			this.menuItemCalf = item(menuItemCow, "Calf", new EventHandler(this.menuItemCalf_Click));
			this.menuItemRFID = item(menuItemCow, "RFID", new EventHandler(this.menuItemRFID_Click));
			this.menuItemBreedingGrid = item(menuItemBatch, "Breeding Grid", new EventHandler(this.menuItemBreedingGrid_Click));
			this.menuItemBatchBred = item(menuItemBatch, "Batch Bred Events", new EventHandler(this.menuItemBatchBred_Click));
			this.menuItemCommands = item(menuItemBatch, "Command Lists", new EventHandler(this.menuItemCommands_Click));
			this.menuItemExpert = item(menuItemBatch, "Expert Command", new EventHandler(this.menuItemExpert_Click));
			this.menuItemAdd = item(menuItemBatch, "Add Command", new EventHandler(this.menuItemAdd_Click));
			this.menuItemPending = item(menuItemBatch, "Pending Updates", new EventHandler(this.menuItemPending_Click));
			this.menuItemZap = item(menuItemBatch, "Zap New Transactions", new EventHandler(this.menuItemZap_Click));
			this.labelHerd = new Label();
			this.labelCow = new Label();
			this.buttonCowId = new Button();
			this.SuspendLayout();
			this.labelHerd.Location = new Point(2, 2);
			this.labelHerd.Size = new Size(236, 40);
			this.buttonCowId.Font = new Font("Tahoma", 14F, FontStyle.Bold);
			this.buttonCowId.Location = new Point(20, 60);
			this.buttonCowId.Size = new Size(200, 60);
			this.buttonCowId.Text = Translator.XL2("Cow ID");
			this.buttonCowId.Click += new EventHandler(this.buttonCowId_Click);
			this.labelCow.Font = new Font("Tahoma", 10F, FontStyle.Bold);
			this.labelCow.Location = new Point(2, 130);
			this.labelCow.Size = new Size(236, 40);
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new Size(240, 294);
			this.Controls.Add(this.labelHerd);
			this.Controls.Add(this.buttonCowId);
			this.Controls.Add(this.labelCow);
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.Text = Services.getTitle();
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.ResumeLayout(false);
		}
	}
}
