/*
 * Runs the main window of a handheld milk-test recorder: a testing grid backed by MilkTestModel
 * takes stall, cow, weight and sick-code entries from an on-screen keypad or an RFID scanner, and
 * the user posts finished turns. The constructor starts a background worker (run) that backs up
 * files, loads the herd list from the stored master file or from the server over XML-RPC, and then
 * polls once a second for trigger flags that menu handlers set (refresh, zap, deliver, herd
 * switch). The worker reaches the window only through Invoke, and the window only through the
 * shared fields cowList, the two cow indexes, progressBarValue and the bool flags. Closing is a
 * two-step handshake between Form1_Closing and the worker through stopThread and threadDone.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;

using Microsoft.WindowsCE.Forms;
using CowCardAxim;
using Nwc.XmlRpc;
using Serial;
using Sound;

namespace PocketTester
{
  /// <summary>
  /// The window and the coordinator of the background worker in one class. Handlers on the window's
  /// thread mostly set flags, and the worker acts on them on its next one-second pass.
  /// </summary>
  public class Form1 : System.Windows.Forms.Form
  {
    /// <summary>
    /// Format for the timestamp header in postArchiveFile: eight date digits, a literal T, then
    /// hours, minutes and seconds separated by colons. The backslashes make T and the colons
    /// literal rather than format characters.
    /// </summary>
    const string ISO_DATETIME = @"yyyyMMdd\THH\:mm\:ss";
    private System.Windows.Forms.TabPage tabPageHerd;
    private System.Windows.Forms.TabPage tabPageTesting;
    private System.Windows.Forms.TabPage tabPagePosted;
    private System.Windows.Forms.Button buttonPostTurn;
    private System.Windows.Forms.TabControl tabControl1;
    private System.Windows.Forms.MainMenu mainMenu1;
    private MilkGrid dataGridTesting;
    private System.Windows.Forms.DataGrid dataGridPosted;

    private AboutForm aboutForm;
    /// <summary>
    /// Built once in the constructor and kept for the life of the form. Grids, the setup form and
    /// the post dialog all work on this same instance.
    /// </summary>
    private MilkTestModel milkTestingModel = null;
    /// <summary>
    /// Cow Id (uint) to Cow, rebuilt by IndexList. When two cows share an Id, the first one wins.
    /// The testing grid gets the new table through setDCIndex after every rebuild.
    /// </summary>
    private Hashtable idCowIndex = null;
    /// <summary>
    /// Scanned EID (long) to Cow. It is rebuilt by IndexList, and mainport_RFIDReceived adds
    /// placeholder cows for unknown tags.
    /// </summary>
    private Hashtable eidCowIndex = null;
    /// <summary>
    /// The herd list. Null means "not loaded": the worker loop then fetches it from the server.
    /// Refresh sets it back to null to force a new fetch, and a failed fetch leaves an empty list
    /// so the loop stops retrying.
    /// </summary>
    private ArrayList cowList = null;
    private Thread myThread = null;
        
        
        
    /// <summary>
    /// Flags shared by the window's thread and the worker, which reads them on each pass.
    /// stopThread ends the worker loop. threadDone is set just before the worker closes the form,
    /// so Form1_Closing lets that close through. triggerDelivery asks the worker to run
    /// deliverPostedTurns.
    /// </summary>
    bool debug = true, stopThread = false, threadDone = false, triggerDelivery = false;
    bool triggerZapActiveTurn = false;
    bool triggerHerdSwitch = false;
    bool launchWebUpdate = false;
        
    /// <summary>
    /// -1 hides the progress bar; otherwise it is a percentage. Loading from file uses 0–70 for
    /// reading and 70–100 for indexing, and a server fetch uses 20, then 35–70 for parsing.
    /// </summary>
    int progressBarValue = -1;
    /// <summary>
    /// Copied from the setup form. While it is true, the worker waits before loading any herd data,
    /// and FirstRunSetup clears it after the setup dialog closes.
    /// </summary>
    bool firstRun = false;
    SetupForm setupForm;
    private Serial.RFIDPort rfidPort;
    public System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
    public System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
    private System.Windows.Forms.ProgressBar progressBar1;

    private Nwc.XmlRpc.XmlRpcRequest client;
    private System.Windows.Forms.MenuItem menuItemWebUpdate;
    private System.Windows.Forms.DataGrid dataGridHerd;
    private System.Windows.Forms.DataGridTableStyle testTableStyle;
    private System.Windows.Forms.DataGridTextBoxColumn testColumnStall;
    private System.Windows.Forms.DataGridTextBoxColumn testColumnCowID;
    private System.Windows.Forms.DataGridTextBoxColumn testColumnWeight;
    private System.Windows.Forms.DataGridTextBoxColumn testColumnSickCode;
    private System.Windows.Forms.MenuItem menuItemInsert;
    private System.Windows.Forms.MenuItem menuItemDelete;
    private System.Windows.Forms.MenuItem menuItemZapTurn;
    private System.Windows.Forms.DataGridTableStyle herdTableStyle;
    private System.Windows.Forms.DataGridTextBoxColumn herdPenColumn;
    private System.Windows.Forms.DataGridTextBoxColumn herdLactColumn;
    private System.Windows.Forms.DataGridTextBoxColumn herdIdColumn;
    private System.Windows.Forms.DataGridTextBoxColumn herdDryColumn;
    private System.Windows.Forms.DataGridTableStyle errorTableStyle;
    private System.Windows.Forms.DataGridTextBoxColumn errorIdColumn;
    private System.Windows.Forms.DataGridTextBoxColumn errorRemarkColumn;
    private System.Windows.Forms.Button buttonDirection;
    private System.Windows.Forms.DataGridTextBoxColumn milkingColumn;
	private System.Windows.Forms.MenuItem menuItemAdmin;
	private System.Windows.Forms.MenuItem menuItemRFID;

    private System.Windows.Forms.DataGridTextBoxColumn herdEidColumn;
	/// <summary>
	/// Set to the last Form1 constructed, so other classes can reach the window.
	/// </summary>
	public static Form1 instance = null;
	/// <summary>
	/// True only when the Bluetooth library file sits in the program folder and its license and
	/// manager could be created. Form1_Closing disposes manager only when this is true.
	/// </summary>
	private bool hasFransonBt = false;
	private Franson.BlueTools.License btlicense = null;

	private System.Windows.Forms.MenuItem menuItemDisableRFID;
    private System.Windows.Forms.MenuItem menuItemRefresh;
	private System.Windows.Forms.MenuItem menuItem1;
	
    
    
    private System.Windows.Forms.MenuItem menuItem6;
	private System.Windows.Forms.MenuItem menuItem5;
	private System.Windows.Forms.MenuItem menuItem7;
	private System.Windows.Forms.TabPage tabPageZapped;
	private System.Windows.Forms.DataGrid dataGridZapped;
	private System.Windows.Forms.DataGridTableStyle dataGridTableStyle2;
	public System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
    private System.Windows.Forms.MenuItem menuItemDeliverPosts;
	private System.Windows.Forms.MenuItem menuItem9;
    private System.Windows.Forms.Button buttonVK_01;
    private System.Windows.Forms.Button buttonVK_02;
    private System.Windows.Forms.Button buttonVK_03;
    private System.Windows.Forms.Button buttonVK_04;
    private System.Windows.Forms.Button buttonVK_05;
    private System.Windows.Forms.Button buttonVK_06;
    private System.Windows.Forms.Button buttonVK_07;
    private System.Windows.Forms.Button buttonVK_08;
    private System.Windows.Forms.Button buttonVK_09;
    private System.Windows.Forms.Button buttonVK_00;
    private System.Windows.Forms.Button buttonVK_DOT;
    private System.Windows.Forms.Button buttonVK_ENTER;
    private System.Windows.Forms.Button buttonVK_CLEAR;
    private System.Windows.Forms.Button buttonVK_BS;
    private System.Windows.Forms.Button buttonSetup;
    private System.Windows.Forms.MenuItem menuItemResetRFID;
    private System.Windows.Forms.Button buttonNextTurn;
	public Franson.BlueTools.Manager manager;
    private System.Windows.Forms.TabPage tabErrors;
    private System.Windows.Forms.DataGrid dataGridErrors;
    private System.Windows.Forms.MenuItem menuItem10;
	private System.Windows.Forms.MenuItem menuItemAbout;
	private System.Windows.Forms.MenuItem menuItemSelectHerd;
	private System.Windows.Forms.MenuItem menuItem3;
	private System.Windows.Forms.MenuItem menuItemTestNetwork;
    private System.Windows.Forms.Timer timer;

    public Nwc.XmlRpc.ProgressStream progressStream = new Nwc.XmlRpc.ProgressStream();
    /// <summary>
    /// Once the user declines an offered program update, updateCheck does not ask again for the
    /// rest of this run.
    /// </summary>
    private bool updateRefused = false;

	/// <summary>
	/// Order matters here. The designer controls must exist before InitializeEditGrid adds the
	/// testing grid to its tab. The model must exist before the grid binds to it and before
	/// SetupForm takes it. The window handle must exist before the worker starts calling Invoke.
	/// </summary>
	public Form1()
    {
      InitializeComponent();

      timer = new System.Windows.Forms.Timer();
      timer.Tick += new EventHandler(this.timerTickProcess);

      instance = this;

      InitializeEditGrid();

      Turn.mkdirs();
      milkTestingModel = new MilkTestModel();
      dataGridTesting.setDataSource(milkTestingModel);
      // The model raises these events. refreshZappedTable and refreshErrorsTable move themselves
      // onto the window's thread with InvokeRequired; refreshPostedTable does not.
      milkTestingModel.refreshPostedTurns += new MilkTestModel.refreshPostedTurnsHandler(refreshPostedTable);
      milkTestingModel.refreshZappedTurns += new MilkTestModel.refreshZappedTurnsHandler(refreshZappedTable);
      milkTestingModel.refreshValidationErrors += new MilkTestModel.refreshValidationErrorsHandler(refreshErrorsTable);

      // SetupForm gets the model and the testing grid. Its sides, stalls, port and sampling
      // options are read later by initializeTestingTable, buttonPostTurn_Click and enableRFID.
      setupForm = new SetupForm(milkTestingModel, dataGridTesting);
      firstRun = setupForm.firstRun;

      // Runs after setupForm exists so the weight column matches the model's samples-only setting
      // from the start.
      setupTestingGridColumns();

      client = new Nwc.XmlRpc.XmlRpcRequest();
      // The XML-RPC client reports download progress through incrementProgressBar, which adds to
      // progressBarValue and stops at 100.
      client.incrementProgressBar += new XmlRpcRequest.incrementProgressBarHandler(incrementProgressBar);
      // Subscribes the empty log method, so messages the library sends to Logger reach no output
      // through this form.
      Logger.Delegate += new Nwc.XmlRpc.Logger.LoggerDelegate(log);

      // Get the deployment directory
      string strExeFilePath = CowCardAxim.NativeMethods.programFolder();

      dataGridTesting.RowHeadersVisible = false;
      dataGridHerd.RowHeadersVisible = false;
      dataGridPosted.RowHeadersVisible = false;
      dataGridZapped.RowHeadersVisible = false;
      dataGridErrors.RowHeadersVisible = false;
      foreach (DataGridTableStyle style in new DataGridTableStyle[] { testTableStyle, herdTableStyle, dataGridTableStyle1, dataGridTableStyle2, errorTableStyle }) style.RowHeadersVisible = false; // the desktop grid takes this from the table style
      foreach (DataGrid grid in new DataGrid[] { dataGridTesting, dataGridHerd, dataGridPosted, dataGridZapped, dataGridErrors }) grid.CaptionVisible = false; // as on the device

      // test franson bt stuff
      try {
		  // Bluetooth support depends only on the library file being present. An exception while
		  // checking leaves the flag false.
		  hasFransonBt = File.Exists(strExeFilePath + "\\BlueTools.dll");
	  }
	  catch (Exception) {}
	  if (hasFransonBt) {
		  // If the license or the manager cannot be created, Bluetooth is treated as absent, so
		  // later code skips manager.Dispose.
		  try {
			  btlicense = new Franson.BlueTools.License();
			  btlicense.LicenseKey = "YOUR_BLUETOOLS_LICENSE_KEY";

			  manager = Franson.BlueTools.Manager.GetManager();
		  }
		  catch (System.Exception) {
			  hasFransonBt = false;
		  }
	  }

      // Set all captions first
      try {
        tabPageHerd.Text = Translator.XL2(tabPageHerd.Text);
        tabPageTesting.Text = Translator.XL2(tabPageTesting.Text);
        tabPagePosted.Text = Translator.XL2(tabPagePosted.Text);

        buttonPostTurn.Text = Translator.XL2(buttonPostTurn.Text);
        buttonDirection.Text = Translator.XL2(buttonDirection.Text);

        dataGridTextBoxColumn1.HeaderText = Translator.XL2(dataGridTextBoxColumn1.HeaderText);
        dataGridTextBoxColumn2.HeaderText = Translator.XL2(dataGridTextBoxColumn2.HeaderText);

        this.Text = Translator.XL2(Text);
        testColumnStall.HeaderText = Translator.XL2(testColumnStall.HeaderText);
        testColumnCowID.HeaderText = Translator.XL2(testColumnCowID.HeaderText);
        testColumnWeight.HeaderText = Translator.XL2(testColumnWeight.HeaderText);
        testColumnSickCode.HeaderText = Translator.XL2(testColumnSickCode.HeaderText);

        herdDryColumn.HeaderText = Translator.XL2(herdDryColumn.HeaderText);
        herdLactColumn.HeaderText = Translator.XL2(herdLactColumn.HeaderText);
        herdIdColumn.HeaderText = Translator.XL2(herdIdColumn.HeaderText);
        herdPenColumn.HeaderText = Translator.XL2(herdPenColumn.HeaderText);

		menuItemRefresh.Text = Translator.XL2(menuItemRefresh.Text);
        menuItemWebUpdate.Text = Translator.XL2(menuItemWebUpdate.Text);
		menuItemAdmin.Text = Translator.XL2(menuItemAdmin.Text);
		menuItemDelete.Text = Translator.XL2(menuItemDelete.Text);
		menuItemInsert.Text = Translator.XL2(menuItemInsert.Text);
		menuItemZapTurn.Text = Translator.XL2(menuItemZapTurn.Text);
      }
      catch (Exception ex) {
        Logger.Delegate(ex.Message, LogLevel.Information);
      }

      // Inputs stay disabled until the worker has loaded the herd and calls enableGUI, so nothing
      // is typed against an empty cow index.
      setGUIState(false);

	  // The scanner menu items are enabled only for licenses with RFID permission. enableRFID
	  // checks the same permission again.
	  menuItemRFID.Enabled = License.getLicense().RfidPermission.Equals(true);
      menuItemResetRFID.Enabled = License.getLicense().RfidPermission.Equals(true);

      this.CreateHandle(); // as on the device, the window exists before the worker Invokes on it
      try {
        ThreadStart runner = new ThreadStart(this.run);
        myThread = new Thread(runner);
        // Below-normal priority favours the window's thread over the worker's file and network
        // work.
        myThread.Priority = ThreadPriority.BelowNormal;
        myThread.Start();
      }
      catch(Exception exc) {
        MessageBox.Show(exc.Message, "Exception");
      }

      // create shortcut in the Start Menu
      try {
		// Writes a Start Menu shortcut once, only if no file of that name exists. The content is
		// "<n>#"<path>"", where n is the path length plus 2 for the quotes, e.g. a 20-character
		// path gives 22#"<path>". Any error is ignored.
		AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
		string appName = assemblyName.Name;
		string shortcutNameAsFile = CowCardAxim.NativeMethods.hostPath(@"\Windows\Start Menu\Programs\" + appName + ".lnk");
		if (!System.IO.File.Exists(shortcutNameAsFile)) {
			string strExeFile = strExeFilePath + "\\"+ appName + ".exe";
			StreamWriter writer = File.CreateText(shortcutNameAsFile);
			writer.WriteLine((strExeFile.Length + 2).ToString() + "#" + "\"" + strExeFile + "\"");
			writer.Close();
		}
      }
      catch (Exception) {}
	}
    
    /// <summary>
    /// Builds the testing grid and its table style in code. MappingName must equal the model's type
    /// name or the style is not applied. The column MappingNames must match the model's property
    /// names. Widths 30+103+43+40 add up to 216 pixels.
    /// </summary>
    private void InitializeEditGrid() {
      dataGridTesting = new MilkGrid();
      dataGridTesting.Location = new System.Drawing.Point(0, 0);
      dataGridTesting.Size = new System.Drawing.Size(240, 143);
      dataGridTesting.Text = "testdataGrid1";
      this.tabPageTesting.Controls.Add(this.dataGridTesting);

      testTableStyle = new DataGridTableStyle();
      testTableStyle.MappingName = "MilkTestModel";
      
      testColumnStall = new DataGridTextBoxColumn();
      testColumnStall.HeaderText = "Stall";
      testColumnStall.MappingName = "Stall";
      testColumnStall.NullText = "(null)";
      testColumnStall.Width = 30;
      testTableStyle.GridColumnStyles.Add(testColumnStall);

      testColumnCowID = new DataGridTextBoxColumn();
      testColumnCowID.HeaderText = "Cow";
      testColumnCowID.MappingName = "Cow";
      testColumnCowID.NullText = "(null)";
      testColumnCowID.Width = 103;
      testTableStyle.GridColumnStyles.Add(testColumnCowID);

      testColumnWeight = new DataGridTextBoxColumn();
      testColumnWeight.HeaderText = "Weight";
      testColumnWeight.MappingName = "Weight";
      testColumnWeight.NullText = "(null)";
      testColumnWeight.Width = 43;
      testTableStyle.GridColumnStyles.Add(testColumnWeight);

      // setupTestingGridColumns can remove the weight column and add its 43 pixels to this column,
      // so the sick-code column is 40 or 83 pixels wide.
      testColumnSickCode = new DataGridTextBoxColumn();
      testColumnSickCode.HeaderText = "CAR";
      testColumnSickCode.MappingName = "SickCode";
      testColumnSickCode.NullText = "(null)";
      testColumnSickCode.Width = 40;
      testTableStyle.GridColumnStyles.Add(testColumnSickCode);
      
      dataGridTesting.TableStyles.Add(testTableStyle);
    }

    /// <summary>
    /// Only the base class disposal runs. setupForm and aboutForm are disposed in Form1_Closing
    /// instead.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose( disposing );
    }
		#region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPageTesting = new System.Windows.Forms.TabPage();
      this.tabPagePosted = new System.Windows.Forms.TabPage();
      this.dataGridPosted = new System.Windows.Forms.DataGrid();
      this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
      this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
      this.tabPageZapped = new System.Windows.Forms.TabPage();
      this.dataGridZapped = new System.Windows.Forms.DataGrid();
      this.dataGridTableStyle2 = new System.Windows.Forms.DataGridTableStyle();
      this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
      this.tabPageHerd = new System.Windows.Forms.TabPage();
      this.dataGridHerd = new System.Windows.Forms.DataGrid();
      this.herdTableStyle = new System.Windows.Forms.DataGridTableStyle();
      this.herdPenColumn = new System.Windows.Forms.DataGridTextBoxColumn();
      this.herdLactColumn = new System.Windows.Forms.DataGridTextBoxColumn();
      this.herdIdColumn = new System.Windows.Forms.DataGridTextBoxColumn();
      this.herdDryColumn = new System.Windows.Forms.DataGridTextBoxColumn();
      this.milkingColumn = new System.Windows.Forms.DataGridTextBoxColumn();
      this.herdEidColumn = new System.Windows.Forms.DataGridTextBoxColumn();
      this.tabErrors = new System.Windows.Forms.TabPage();
      this.dataGridErrors = new System.Windows.Forms.DataGrid();
      this.errorTableStyle = new System.Windows.Forms.DataGridTableStyle();
      this.errorIdColumn = new System.Windows.Forms.DataGridTextBoxColumn();
      this.errorRemarkColumn = new System.Windows.Forms.DataGridTextBoxColumn();
      this.buttonPostTurn = new System.Windows.Forms.Button();
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.menuItemAdmin = new System.Windows.Forms.MenuItem();
      this.menuItemRefresh = new System.Windows.Forms.MenuItem();
      this.menuItemSelectHerd = new System.Windows.Forms.MenuItem();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.menuItemWebUpdate = new System.Windows.Forms.MenuItem();
      this.menuItem6 = new System.Windows.Forms.MenuItem();
      this.menuItemInsert = new System.Windows.Forms.MenuItem();
      this.menuItemDelete = new System.Windows.Forms.MenuItem();
      this.menuItem7 = new System.Windows.Forms.MenuItem();
      this.menuItemZapTurn = new System.Windows.Forms.MenuItem();
      this.menuItem5 = new System.Windows.Forms.MenuItem();
      this.menuItemDeliverPosts = new System.Windows.Forms.MenuItem();
      this.menuItem9 = new System.Windows.Forms.MenuItem();
      this.menuItemRFID = new System.Windows.Forms.MenuItem();
      this.menuItemDisableRFID = new System.Windows.Forms.MenuItem();
      this.menuItemResetRFID = new System.Windows.Forms.MenuItem();
      this.menuItem10 = new System.Windows.Forms.MenuItem();
      this.menuItemAbout = new System.Windows.Forms.MenuItem();
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.buttonDirection = new System.Windows.Forms.Button();
      this.buttonVK_01 = new System.Windows.Forms.Button();
      this.buttonVK_02 = new System.Windows.Forms.Button();
      this.buttonVK_03 = new System.Windows.Forms.Button();
      this.buttonVK_04 = new System.Windows.Forms.Button();
      this.buttonVK_05 = new System.Windows.Forms.Button();
      this.buttonVK_06 = new System.Windows.Forms.Button();
      this.buttonVK_07 = new System.Windows.Forms.Button();
      this.buttonVK_08 = new System.Windows.Forms.Button();
      this.buttonVK_09 = new System.Windows.Forms.Button();
      this.buttonVK_00 = new System.Windows.Forms.Button();
      this.buttonVK_DOT = new System.Windows.Forms.Button();
      this.buttonVK_ENTER = new System.Windows.Forms.Button();
      this.buttonVK_CLEAR = new System.Windows.Forms.Button();
      this.buttonVK_BS = new System.Windows.Forms.Button();
      this.buttonSetup = new System.Windows.Forms.Button();
      this.buttonNextTurn = new System.Windows.Forms.Button();
      this.menuItemTestNetwork = new System.Windows.Forms.MenuItem();
      this.menuItem3 = new System.Windows.Forms.MenuItem();
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add(this.tabPageTesting);
      this.tabControl1.Controls.Add(this.tabPagePosted);
      this.tabControl1.Controls.Add(this.tabPageZapped);
      this.tabControl1.Controls.Add(this.tabPageHerd);
      this.tabControl1.Controls.Add(this.tabErrors);
      this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
      this.tabControl1.Location = new System.Drawing.Point(0, 0);
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new System.Drawing.Size(240, 168);
      this.tabControl1.GotFocus += new System.EventHandler(this.tabControl1_FocusChanged);
      this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
      // 
      // tabPageTesting
      // 
      this.tabPageTesting.Location = new System.Drawing.Point(0, 0);
      this.tabPageTesting.Size = new System.Drawing.Size(240, 145);
      this.tabPageTesting.Text = "Testing";
      // 
      // tabPagePosted
      // 
      this.tabPagePosted.Controls.Add(this.dataGridPosted);
      this.tabPagePosted.Location = new System.Drawing.Point(0, 0);
      this.tabPagePosted.Size = new System.Drawing.Size(232, 142);
      this.tabPagePosted.Text = "Posted";
      // 
      // dataGridPosted
      // 
      this.dataGridPosted.Location = new System.Drawing.Point(0, 0);
      this.dataGridPosted.Size = new System.Drawing.Size(240, 143);
      this.dataGridPosted.TableStyles.Add(this.dataGridTableStyle1);
      this.dataGridPosted.Click += new System.EventHandler(this.dataGridPosted_Click);
      // 
      // dataGridTableStyle1
      // 
      this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn1);
      this.dataGridTableStyle1.MappingName = "PostInfo[]";
      // 
      // dataGridTextBoxColumn1
      // 
      this.dataGridTextBoxColumn1.HeaderText = "TimeStamp";
      this.dataGridTextBoxColumn1.MappingName = "TimeStamp";
      this.dataGridTextBoxColumn1.Width = 224;
      // 
      // tabPageZapped
      // 
      this.tabPageZapped.Controls.Add(this.dataGridZapped);
      this.tabPageZapped.Location = new System.Drawing.Point(0, 0);
      this.tabPageZapped.Size = new System.Drawing.Size(232, 142);
      this.tabPageZapped.Text = "Zapped";
      // 
      // dataGridZapped
      // 
      this.dataGridZapped.Location = new System.Drawing.Point(0, 0);
      this.dataGridZapped.Size = new System.Drawing.Size(240, 143);
      this.dataGridZapped.TableStyles.Add(this.dataGridTableStyle2);
      this.dataGridZapped.Click += new System.EventHandler(this.dataGridZap_Click);
      // 
      // dataGridTableStyle2
      // 
      this.dataGridTableStyle2.GridColumnStyles.Add(this.dataGridTextBoxColumn2);
      this.dataGridTableStyle2.MappingName = "PostInfo[]";
      // 
      // dataGridTextBoxColumn2
      // 
      this.dataGridTextBoxColumn2.HeaderText = "TimeStamp";
      this.dataGridTextBoxColumn2.MappingName = "TimeStamp";
      this.dataGridTextBoxColumn2.Width = 224;
      // 
      // tabPageHerd
      // 
      this.tabPageHerd.Controls.Add(this.dataGridHerd);
      this.tabPageHerd.Location = new System.Drawing.Point(0, 0);
      this.tabPageHerd.Size = new System.Drawing.Size(232, 142);
      this.tabPageHerd.Text = "Herd";
      // 
      // dataGridHerd
      // 
      this.dataGridHerd.Location = new System.Drawing.Point(0, 0);
      this.dataGridHerd.Size = new System.Drawing.Size(240, 143);
      this.dataGridHerd.TableStyles.Add(this.herdTableStyle);
      // 
      // herdTableStyle
      // 
      this.herdTableStyle.GridColumnStyles.Add(this.herdPenColumn);
      this.herdTableStyle.GridColumnStyles.Add(this.herdLactColumn);
      this.herdTableStyle.GridColumnStyles.Add(this.herdIdColumn);
      this.herdTableStyle.GridColumnStyles.Add(this.herdDryColumn);
      this.herdTableStyle.GridColumnStyles.Add(this.milkingColumn);
      this.herdTableStyle.GridColumnStyles.Add(this.herdEidColumn);
      this.herdTableStyle.MappingName = "ArrayList";
      // 
      // herdPenColumn
      // 
      this.herdPenColumn.HeaderText = "Pen";
      this.herdPenColumn.MappingName = "Pen";
      this.herdPenColumn.Width = 26;
      // 
      // herdLactColumn
      // 
      this.herdLactColumn.HeaderText = "Lac";
      this.herdLactColumn.MappingName = "Lact";
      this.herdLactColumn.Width = 26;
      // 
      // herdIdColumn
      // 
      this.herdIdColumn.HeaderText = "Id";
      this.herdIdColumn.MappingName = "Id";
      this.herdIdColumn.Width = 31;
      // 
      // herdDryColumn
      // 
      this.herdDryColumn.HeaderText = "Dry";
      this.herdDryColumn.MappingName = "Dry";
      this.herdDryColumn.Width = 30;
      // 
      // milkingColumn
      // 
      this.milkingColumn.HeaderText = "Mk";
      this.milkingColumn.MappingName = "Milking";
      this.milkingColumn.NullText = "";
      this.milkingColumn.Width = 21;
      // 
      // herdEidColumn
      // 
      this.herdEidColumn.HeaderText = "Eid";
      this.herdEidColumn.MappingName = "Eid";
      this.herdEidColumn.Width = 100;
      // 
      // tabErrors
      // 
      this.tabErrors.Controls.Add(this.dataGridErrors);
      this.tabErrors.Location = new System.Drawing.Point(0, 0);
      this.tabErrors.Size = new System.Drawing.Size(232, 142);
      this.tabErrors.Text = "Errors";
      // 
      // dataGridErrors
      // 
      this.dataGridErrors.Location = new System.Drawing.Point(0, 0);
      this.dataGridErrors.Size = new System.Drawing.Size(240, 143);
      this.dataGridErrors.TableStyles.Add(this.errorTableStyle);
      // 
      // errorTableStyle
      // 
      this.errorTableStyle.GridColumnStyles.Add(this.errorIdColumn);
      this.errorTableStyle.GridColumnStyles.Add(this.errorRemarkColumn);
      this.errorTableStyle.MappingName = "ArrayList";
      // 
      // errorIdColumn
      // 
      this.errorIdColumn.HeaderText = "Cow";
      this.errorIdColumn.MappingName = "Cow";
      // 
      // errorRemarkColumn
      // 
      this.errorRemarkColumn.HeaderText = "Remark";
      this.errorRemarkColumn.MappingName = "Remark";
      this.errorRemarkColumn.Width = 173;
      // 
      // buttonPostTurn
      // 
      this.buttonPostTurn.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
      this.buttonPostTurn.Location = new System.Drawing.Point(158, 240);
      this.buttonPostTurn.Size = new System.Drawing.Size(80, 16);
      this.buttonPostTurn.Text = "Post";
      this.buttonPostTurn.Click += new System.EventHandler(this.buttonPostTurn_Click);
      // 
      // mainMenu1
      // 
      this.mainMenu1.MenuItems.Add(this.menuItemAdmin);
      // 
      // menuItemAdmin
      // 
      this.menuItemAdmin.MenuItems.Add(this.menuItemRefresh);
      this.menuItemAdmin.MenuItems.Add(this.menuItemSelectHerd);
      this.menuItemAdmin.MenuItems.Add(this.menuItem1);
      this.menuItemAdmin.MenuItems.Add(this.menuItemWebUpdate);
      this.menuItemAdmin.MenuItems.Add(this.menuItem6);
      this.menuItemAdmin.MenuItems.Add(this.menuItemInsert);
      this.menuItemAdmin.MenuItems.Add(this.menuItemDelete);
      this.menuItemAdmin.MenuItems.Add(this.menuItem7);
      this.menuItemAdmin.MenuItems.Add(this.menuItemZapTurn);
      this.menuItemAdmin.MenuItems.Add(this.menuItem5);
      this.menuItemAdmin.MenuItems.Add(this.menuItemDeliverPosts);
      this.menuItemAdmin.MenuItems.Add(this.menuItem9);
      this.menuItemAdmin.MenuItems.Add(this.menuItemRFID);
      this.menuItemAdmin.MenuItems.Add(this.menuItemDisableRFID);
      this.menuItemAdmin.MenuItems.Add(this.menuItemResetRFID);
      this.menuItemAdmin.MenuItems.Add(this.menuItem3);
      this.menuItemAdmin.MenuItems.Add(this.menuItemTestNetwork);
      this.menuItemAdmin.MenuItems.Add(this.menuItem10);
      this.menuItemAdmin.MenuItems.Add(this.menuItemAbout);
      this.menuItemAdmin.Text = "Admin";
      // 
      // menuItemRefresh
      // 
      this.menuItemRefresh.Text = "Refresh";
      this.menuItemRefresh.Click += new System.EventHandler(this.menuItemRefresh_Click);
      // 
      // menuItemSelectHerd
      // 
      this.menuItemSelectHerd.Enabled = false;
      this.menuItemSelectHerd.Text = "Select Herd";
      this.menuItemSelectHerd.Click += new System.EventHandler(this.menuItemSelectHerd_Click);
      // 
      // menuItem1
      // 
      this.menuItem1.Text = "-";
      // 
      // menuItemWebUpdate
      // 
      this.menuItemWebUpdate.Text = "Web Update";
      this.menuItemWebUpdate.Click += new System.EventHandler(this.menuItemWebUpdate_Click);
      // 
      // menuItem6
      // 
      this.menuItem6.Text = "-";
      // 
      // menuItemInsert
      // 
      this.menuItemInsert.Text = "Insert";
      this.menuItemInsert.Click += new System.EventHandler(this.menuItemInsert_Click);
      // 
      // menuItemDelete
      // 
      this.menuItemDelete.Text = "Delete";
      this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
      // 
      // menuItem7
      // 
      this.menuItem7.Text = "-";
      // 
      // menuItemZapTurn
      // 
      this.menuItemZapTurn.Text = "Zap Active Turn";
      this.menuItemZapTurn.Click += new System.EventHandler(this.menuItemZapTurn_Click);
      // 
      // menuItem5
      // 
      this.menuItem5.Text = "-";
      // 
      // menuItemDeliverPosts
      // 
      this.menuItemDeliverPosts.Text = "Deliver All Posted Turns";
      this.menuItemDeliverPosts.Click += new System.EventHandler(this.menuItemDeliverPosts_Click);
      // 
      // menuItem9
      // 
      this.menuItem9.Text = "-";
      // 
      // menuItemRFID
      // 
      this.menuItemRFID.Text = "Enable RFID";
      this.menuItemRFID.Click += new System.EventHandler(this.menuItemRFID_Click);
      // 
      // menuItemDisableRFID
      // 
      this.menuItemDisableRFID.Enabled = false;
      this.menuItemDisableRFID.Text = "Disable RFID";
      this.menuItemDisableRFID.Click += new System.EventHandler(this.menuItemDisableRFID_Click);
      // 
      // menuItemResetRFID
      // 
      this.menuItemResetRFID.Text = "Reset RFID";
      this.menuItemResetRFID.Click += new System.EventHandler(this.menuItemResetRFID_Click);
      // 
      // menuItem10
      // 
      this.menuItem10.Text = "-";
      // 
      // menuItemAbout
      // 
      this.menuItemAbout.Text = "About";
      this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
      // 
      // progressBar1
      // 
      this.progressBar1.Location = new System.Drawing.Point(2, 258);
      this.progressBar1.Size = new System.Drawing.Size(236, 7);
      this.progressBar1.Visible = false;
      // 
      // buttonDirection
      // 
      this.buttonDirection.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
      this.buttonDirection.Location = new System.Drawing.Point(158, 189);
      this.buttonDirection.Size = new System.Drawing.Size(80, 15);
      this.buttonDirection.Text = "Advance Down";
      this.buttonDirection.Click += new System.EventHandler(this.buttonDirection_Click);
      // 
      // buttonVK_01
      // 
      this.buttonVK_01.Location = new System.Drawing.Point(2, 214);
      this.buttonVK_01.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_01.Text = "1";
      this.buttonVK_01.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_02
      // 
      this.buttonVK_02.Location = new System.Drawing.Point(54, 214);
      this.buttonVK_02.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_02.Text = "2";
      this.buttonVK_02.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_03
      // 
      this.buttonVK_03.Location = new System.Drawing.Point(106, 214);
      this.buttonVK_03.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_03.Text = "3";
      this.buttonVK_03.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_04
      // 
      this.buttonVK_04.Location = new System.Drawing.Point(2, 192);
      this.buttonVK_04.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_04.Text = "4";
      this.buttonVK_04.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_05
      // 
      this.buttonVK_05.Location = new System.Drawing.Point(54, 192);
      this.buttonVK_05.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_05.Text = "5";
      this.buttonVK_05.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_06
      // 
      this.buttonVK_06.Location = new System.Drawing.Point(106, 192);
      this.buttonVK_06.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_06.Text = "6";
      this.buttonVK_06.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_07
      // 
      this.buttonVK_07.Location = new System.Drawing.Point(2, 170);
      this.buttonVK_07.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_07.Text = "7";
      this.buttonVK_07.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_08
      // 
      this.buttonVK_08.Location = new System.Drawing.Point(54, 170);
      this.buttonVK_08.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_08.Text = "8";
      this.buttonVK_08.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_09
      // 
      this.buttonVK_09.Location = new System.Drawing.Point(106, 170);
      this.buttonVK_09.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_09.Text = "9";
      this.buttonVK_09.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_00
      // 
      this.buttonVK_00.Location = new System.Drawing.Point(54, 236);
      this.buttonVK_00.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_00.Text = "0";
      this.buttonVK_00.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_DOT
      // 
      this.buttonVK_DOT.Location = new System.Drawing.Point(2, 236);
      this.buttonVK_DOT.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_DOT.Text = ".";
      this.buttonVK_DOT.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_ENTER
      // 
      this.buttonVK_ENTER.Location = new System.Drawing.Point(106, 236);
      this.buttonVK_ENTER.Size = new System.Drawing.Size(50, 20);
      this.buttonVK_ENTER.Text = "ENT";
      this.buttonVK_ENTER.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_CLEAR
      // 
      this.buttonVK_CLEAR.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
      this.buttonVK_CLEAR.Location = new System.Drawing.Point(158, 170);
      this.buttonVK_CLEAR.Size = new System.Drawing.Size(39, 17);
      this.buttonVK_CLEAR.Text = "CLR";
      this.buttonVK_CLEAR.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonVK_BS
      // 
      this.buttonVK_BS.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
      this.buttonVK_BS.Location = new System.Drawing.Point(199, 170);
      this.buttonVK_BS.Size = new System.Drawing.Size(39, 17);
      this.buttonVK_BS.Text = "DEL";
      this.buttonVK_BS.Click += new System.EventHandler(this.buttonVK_Click);
      // 
      // buttonSetup
      // 
      this.buttonSetup.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
      this.buttonSetup.Location = new System.Drawing.Point(158, 223);
      this.buttonSetup.Size = new System.Drawing.Size(80, 15);
      this.buttonSetup.Text = "Setup";
      this.buttonSetup.Click += new System.EventHandler(this.buttonSetup_Click);
      // 
      // buttonNextTurn
      // 
      this.buttonNextTurn.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
      this.buttonNextTurn.Location = new System.Drawing.Point(158, 206);
      this.buttonNextTurn.Size = new System.Drawing.Size(80, 15);
      this.buttonNextTurn.Text = "Next Turn";
      this.buttonNextTurn.Click += new System.EventHandler(this.buttonNextTurn_Click);
      // 
      // menuItemTestNetwork
      // 
      this.menuItemTestNetwork.Text = "Test Network";
      this.menuItemTestNetwork.Click += new System.EventHandler(this.menuItemTestNetwork_Click);
      // 
      // menuItem3
      // 
      this.menuItem3.Text = "-";
      // 
      // Form1
      // 
      this.BackColor = System.Drawing.Color.SteelBlue;
      this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular); // the device's Tahoma: Mono's default font does not fit the 20-pixel keys
      this.ClientSize = new System.Drawing.Size(240, 268);
      this.Controls.Add(this.buttonNextTurn);
      this.Controls.Add(this.buttonSetup);
      this.Controls.Add(this.buttonVK_BS);
      this.Controls.Add(this.buttonVK_CLEAR);
      this.Controls.Add(this.buttonVK_ENTER);
      this.Controls.Add(this.buttonVK_DOT);
      this.Controls.Add(this.buttonVK_00);
      this.Controls.Add(this.buttonVK_09);
      this.Controls.Add(this.buttonVK_08);
      this.Controls.Add(this.buttonVK_07);
      this.Controls.Add(this.buttonVK_06);
      this.Controls.Add(this.buttonVK_05);
      this.Controls.Add(this.buttonVK_04);
      this.Controls.Add(this.buttonVK_03);
      this.Controls.Add(this.buttonVK_02);
      this.Controls.Add(this.buttonVK_01);
      this.Controls.Add(this.buttonDirection);
      this.Controls.Add(this.progressBar1);
      this.Controls.Add(this.tabControl1);
      this.Controls.Add(this.buttonPostTurn);
      this.MaximizeBox = false;
      this.Menu = this.mainMenu1;
      this.MinimizeBox = false;
      this.Text = "PocketTester";
      this.Load += new System.EventHandler(this.Form1_Load);
      this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);

    }


		#endregion
    
    // The main entry point for the application.
		static void Main() 
		{
			// Checks the license before any window exists; an expired or read-only license ends
			// the program here.
			License license = License.getLicense();

			// Try sleeping to force data write from sync service to license xml file.
			for (int i=0; license.isTrial && i<3; i++, license=License.getLicense()) {
				try {System.Threading.Thread.Sleep(500); } catch {}
				License.refreshLicense();
			}

			DateTime expire = license.expireDate;
			bool trial = license.isTrial;
			long now = DateTime.Now.Ticks;
			// With now and expiry in ticks, diff > 0 means the expiry date has passed, and its
			// absolute value is the distance from expiry either way.
			long diff = now - expire.Ticks; // positive value indicates expired condition
			// 42 days in 100-ns ticks: 42 × 86,400 s × 10,000,000 = 36,288,000,000,000.
			long grace = 42L * 24L * 60L * 60L * 10000000L;
			TimeSpan elapsed = TimeSpan.FromTicks(Math.Abs(diff));
			// Grace left is 42 days minus the distance from expiry. It is shown only in the
			// expired-within-grace case, e.g. 10 days past expiry gives 32 days left.
			TimeSpan graceLeft = TimeSpan.FromTicks(grace - Math.Abs(diff));
			string expiringMsg = "Your " + ((trial) ? "trial will end" : "license will expire") + " in " + elapsed.Days + " days.";
			string expiredMsg = "Your " + ((trial) ? "trial has ended." : "license has expired.");
			string graceLeftMsg = "You have " + graceLeft.Days + " days remaining in your grace period.";
			string contactDRANOVEX = "Please contact DRANOVEX to "+((trial)?"purchase":"upgrade")+" your license!";
			// Three outcomes. Expired by at most 42 days: warn and continue. Expired by more than
			// 42 days: warn and exit without opening the window. Not yet expired but within 42
			// days: show the days until expiry and continue.
			if (now > expire.Ticks)
			{
				if (diff <= grace) {
					MessageBox.Show(expiredMsg+"\n\n"+graceLeftMsg+"\n\n"+contactDRANOVEX, "PT305");
				}
				else {
					MessageBox.Show(expiredMsg+"\n\n"+contactDRANOVEX, "PT305");
					System.Windows.Forms.Application.Exit();
					return;
				}
			}
			else
			{
				if (Math.Abs(diff) <= grace) MessageBox.Show(expiringMsg+"\n\n"+contactDRANOVEX, "PT305");
			}

			// A license without full (write) permission exits here; otherwise the window runs
			// until closed.
			if (!License.getLicense().FullPermission.Equals(true)) {
				MessageBox.Show("You have a read-only license.\n\nA WRITE license is required!\n\n"+contactDRANOVEX, "PT305");
				System.Windows.Forms.Application.Exit();
			}
			else System.Windows.Forms.Application.Run(new Form1());
		}
    
    private void log(string message, Nwc.XmlRpc.LogLevel level)
    {}
    
    // Persist any changes to the current turn
    private void persistTestingTable()
    {
      milkTestingModel.persistIfRequired();
    }

	/// <summary>
	/// Runs on the window's thread by Invoke from the worker. If the setup values do not parse as
	/// integers, it falls back to 2 sides of 10 stalls. It restores persisted sides, tells the
	/// setup form the starting stall, and rebinds the grid.
	/// </summary>
	private void initializeTestingTable(object sender, System.EventArgs args) {
		try {
		  int sides = 2;
		  int stalls = 10;
		  try {
			sides = int.Parse(setupForm.getNumberOfSides());
			stalls = int.Parse(setupForm.getNumberOfStalls());
		  }
		  catch (Exception ex) { if (debug) MessageBox.Show(ex.Message);}

		  milkTestingModel.retrievePersistedSides(sides, stalls);
		  setupForm.setStartingStall(milkTestingModel.getStartingStall());
		  // Clearing DataSource first forces the grid to rebind, even though the same model object
		  // is assigned again.
		  dataGridTesting.DataSource = null;
		  dataGridTesting.DataSource = milkTestingModel;
		  dataGridTesting.Invalidate();
		}
		catch (Exception ex) {
			if (debug) MessageBox.Show(ex.Message);
			Logger.Delegate(ex.Message, LogLevel.Information);
		}

		dataGridTesting.selectHomeCellIfNoneSelected();
		dataGridTesting.Focus();
	}

    /// <summary>
    /// Refreshes the three file-based lists but leaves the testing model alone. refreshAllTables
    /// below also reloads the model.
    /// </summary>
    private void refreshTables(object sender, System.EventArgs args)  {
      refreshPostedTable();
      refreshZappedTable();
      refreshErrorsTable();
    }

    private void refreshAllTables(object sender, System.EventArgs args) {
   	  refreshTestingTable();
      refreshPostedTable();
      refreshZappedTable();
      refreshErrorsTable();
    }
		
    /// <summary>
    /// Reloads the model and redraws; callers on the worker reach it through refreshAllTables via
    /// Invoke.
    /// </summary>
    private void refreshTestingTable() {
		milkTestingModel.refresh();
		dataGridTesting.Invalidate();
    }

    /// <summary>
    /// Binds the posted list fresh each time. From the worker this runs through RefreshUpdate by
    /// Invoke.
    /// </summary>
    private void refreshPostedTable() {
      dataGridPosted.DataSource = Turn.getPostedList();
      dataGridPosted.Invalidate();
    }

    private void refreshZappedTable() {
		// When called from another thread, it re-calls itself on the window's thread and returns.
		// The same pattern is used in refreshErrorsTable.
		if (InvokeRequired) { Invoke(new MilkTestModel.refreshZappedTurnsHandler(refreshZappedTable)); return; }
		dataGridZapped.DataSource = Turn.getZappedList();
		dataGridZapped.Invalidate();
	  }

	  private void refreshErrorsTable() {
		if (InvokeRequired) { Invoke(new MilkTestModel.refreshValidationErrorsHandler(refreshErrorsTable)); return; }
		// Set to null first so the grid rebinds even if the list object is unchanged.
		dataGridErrors.DataSource = null;
		dataGridErrors.DataSource = Turn.getValidationErrorsList();
		dataGridErrors.Invalidate();
    }

    private void Form1_Load(object sender, System.EventArgs e)
    {
      aboutForm = new AboutForm();

	  // The warning repeats on every start for as long as old data is found in My Documents.
	  if (Turn.hasMyDocumentsData())
		  MessageBox.Show("PocketTester now stores all data on the SD card.\n\nYou have old data stored in My Documents.  Please review and manually remove these files and folders.\n\nThis warning will display on each startup until My Documents no longer contains PocketTester data.", "WARNING!");
    }

    /// <summary>
    /// Saves the selected side first, so a cancelled post still keeps the entered data. Posting is
    /// refused when validation fails, unless the turn is samples-only.
    /// </summary>
    private void buttonPostTurn_Click(object sender, System.EventArgs e)
    {
      milkTestingModel.persistSide(milkTestingModel.getSelectedSide());
        
		if (!milkTestingModel.validateReadyToPost() && !milkTestingModel.isSamplesOnly())
        {
			string msg = "Please verify that you have entered a milk weight for every identified cow.";

			MessageBox.Show("Your test data is incomplete!\n\n" + msg, "Post Turn", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			return;
        }

        // Empty sample number or pen means this is the first post of the session, so the values
        // last stored by Turn are used.
        if (milkTestingModel.nextSample.Equals(string.Empty))
          milkTestingModel.nextSample = Turn.getNextSample();

        if (milkTestingModel.lastPen.Equals(string.Empty))
          milkTestingModel.lastPen = Turn.getLastPen();

        // The count of sample numbers the dialog needs. By default it is the cows on the side;
        // with samples assigned to stalls it is every stall, including empty ones; when sick cows
        // are skipped it is only the non-sick cows.
        int stallsToSample = milkTestingModel.getCurrentSidePopulation();
        if (setupForm.assignSamplesToStalls())
          stallsToSample = milkTestingModel.getNumberStalls();
         else if (setupForm.skipSamplingSickCows())
          stallsToSample = milkTestingModel.getCurrentSideNonSickPopulation();
        string milking = milkTestingModel.milking.ToString();
        
        PostTurnForm postDialog = new PostTurnForm(milkTestingModel.nextSample, milkTestingModel.lastPen, milking, dataGridTesting.getSamplesIndex(), stallsToSample);
        postDialog.ShowDialog();

        bool postCanceled = postDialog.canceled;
        string startingSample = postDialog.startingSample;
        string penAssignment = postDialog.penAssignment;
        string milkingNumber = postDialog.milkingNumber;
        postDialog.Dispose();

        if (postCanceled)
          return;
        
        // The dialog's pen, milking number and starting sample are applied to the model.
        // setStartingSample returns the samples it assigned, which the grid then shows before
        // posting the turn.
        milkTestingModel.setPenAssignment(penAssignment);
        milkTestingModel.milking = byte.Parse(milkingNumber);
        Hashtable samples = milkTestingModel.setStartingSample(startingSample, setupForm.assignSamplesToStalls(), setupForm.skipSamplingSickCows());
        dataGridTesting.addSamples(samples);
        dataGridTesting.postTurn();
		dataGridHerd.Invalidate();

        // Stores the model's updated next sample and pen, so the next post, even after a restart,
        // offers to continue from them.
        Turn.setNextSample(milkTestingModel.nextSample);
        Turn.setLastPen(milkTestingModel.lastPen);

      focusTestingGrid();
    }

    private void tabControl1_FocusChanged(object sender, System.EventArgs e)
    {
      // SelectedIndex is -1 when no tab is selected, and TabPages cannot be indexed with it.
      if (tabControl1.SelectedIndex < 0)
        return;

      TabPage page = tabControl1.TabPages[tabControl1.SelectedIndex];
      if (page != null && page.Equals(tabPageTesting))
      {
        // Returns to the cell being edited if there is one; otherwise it selects the home cell,
        // but only when no cell is selected.
        if (!dataGridTesting.selectEditingCell())
          dataGridTesting.selectHomeCellIfNoneSelected();
        dataGridTesting.Focus();
      }
    }

    private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
    {
		try {
			tabControl1_FocusChanged(sender, e);
			// Every tab change saves the selected side, so leaving the testing tab keeps partial
			// entries.
			milkTestingModel.persistSide(milkTestingModel.getSelectedSide());
		}
		catch (Exception ex) {
			MessageBox.Show(ex.Message, "Exception");
		}
    }

    private void buttonRefresh_Click(object sender, System.EventArgs e)
    {
      try {
        cowList = null;
		dataGridHerd.DataSource = null;
        idCowIndex = new Hashtable();
        eidCowIndex = new Hashtable();
        dataGridHerd.Invalidate();
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "Exception");
      }
    }
            
    /// <summary>
    /// Returns null when no master list file exists, and otherwise a list that may be empty. The
    /// first line is a header and is skipped. A line that Cow cannot parse shows a message and is
    /// left out. Runs on the worker, and sets Turn.refreshDate to the file's last write time.
    /// </summary>
    public System.Collections.ArrayList DeserializeCowList() {
      System.Collections.ArrayList list = Turn.hasMasterList() ? new System.Collections.ArrayList() : null;
        
      if (Turn.hasMasterList()) {
        FileInfo cows = Turn.getMasterList();
        Turn.refreshDate = cows.LastWriteTime;

        StreamReader file = new StreamReader(cows.FullName);
        String line = null;
        String header = file.ReadLine();
        // Progress uses bytes, not lines. The StreamReader reads ahead into its buffer, so
        // Position can run ahead of the line being parsed.
        int total = (int)file.BaseStream.Length;
        int line_num = 0;
        while((line = file.ReadLine()) != null) {
          try {
            list.Add(new Cow(line));
            }
          catch (Exception ex) {
            MessageBox.Show("Cow()\n" + ex.Message);
            }

          // Post-increment makes the first line (0) and every 1000th after it update the bar, e.g.
          // position 35,000 of 100,000 bytes gives 35,000×70/100,000 = 24.
          if ((line_num++)%1000 == 0) {
            progressBarValue = (int)(file.BaseStream.Position*70/total);
            this.Invoke(new EventHandler(refreshProgressBar));
          }
        }

        file.Close();
      }

      return list;
    }
        
    private void menuItemWebUpdate_Click(object sender, System.EventArgs e) {
      // Ends the worker loop. After the loop the worker opens the browser and then closes the
      // form.
      stopThread = true;
      launchWebUpdate = true;
    }

	private void menuItemInsert_Click(object sender, System.EventArgs e)
	{
		dataGridTesting.insert();
	}

	private void menuItemDelete_Click(object sender, System.EventArgs e)
	{
		dataGridTesting.delete();
	}

	private void menuItemZapTurn_Click(object sender, System.EventArgs e)
	{
		string msg = Translator.XL2("Are you sure?");
		DialogResult res = MessageBox.Show(msg, menuItemZapTurn.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
		// Any answer except No sets the flag, and the worker runs zapActiveTurn within about a
		// second.
		if (!DialogResult.No.Equals(res)) triggerZapActiveTurn = true;
	}

    private void buttonDirection_Click(object sender, System.EventArgs e) {
        // Cycles the advance mode by incrementing the enum and wrapping from IdWt back to Dn. The
        // label follows whichever value is reached.
        if (dataGridTesting.mode == MilkGrid.autoAdvanceMode.IdWt) dataGridTesting.mode = MilkGrid.autoAdvanceMode.Dn;
        else dataGridTesting.mode++;

        switch (dataGridTesting.mode) {
          case MilkGrid.autoAdvanceMode.Up:
            buttonDirection.Text = Translator.XL2("Advance Up");
            break;
          case MilkGrid.autoAdvanceMode.Dn:
            buttonDirection.Text = Translator.XL2("Advance Down");
            break;
          case MilkGrid.autoAdvanceMode.Oe:
            buttonDirection.Text = Translator.XL2("Advance O-E");
            break;
          case MilkGrid.autoAdvanceMode.IdWt:
            buttonDirection.Text = Translator.XL2("Advance Id-Wt");
            break;
        }

        // A null sender makes getKeyPressEvent return null, so this mainly gives focus back to the
        // testing grid.
        this.buttonVK_Click(null, null);
    }
    
    /// <summary>
    /// Runs on the window's thread. With several herds, the user picks one, and a cancelled picker
    /// (pickedChoice null) returns without changing Turn.herdcode. With exactly one herd, that herd
    /// is used. With none, the current code is kept. The legacy herd name is stored as null.
    /// </summary>
    void selectHerd() {
        string defaultHerd = Turn.herdcode;
        string[] herds = Turn.getHerds();
		menuItemSelectHerd.Enabled = (herds.Length > 1);
        if (herds.Length > 1) {
			string prompt = "Please Select a Herd";
			if (defaultHerd != null) prompt = "Currrently Selected Herd: " + defaultHerd;
			CowCardAxim.ItemSelector selector = new CowCardAxim.ItemSelector("Select Herd", prompt, 18, 6, 30, defaultHerd != null);
			selector.setChoices(herds);
			selector.ShowDialog();
			if (selector.pickedChoice == null) return;
            defaultHerd = selector.pickedChoice.ToString();
        }
        else if (herds.Length == 1) defaultHerd = herds[0];
        if (defaultHerd != null && defaultHerd.Equals(Turn.LEGACY_HERD)) defaultHerd = null;
        Turn.setHerdcode(defaultHerd);
    }
    
	/// <summary>
	/// Moves the named file from My Documents to the root of the storage card. It overwrites any
	/// copy there and deletes the source only after the copy succeeds. Shows the backup form first;
	/// any error is ignored, and the file stays put.
	/// </summary>
	private void archive(string cabFile) {
		try {
			FileInfo src = new FileInfo(CowCardAxim.NativeMethods.hostPath(@"\My Documents\" + cabFile));
			if (src.Exists) {
				this.Invoke(new EventHandler(backupStart));
				string card = BRINENOR.StorageCard.getSDCardDir();
				if (card != null) {
					FileInfo dst = new FileInfo(CowCardAxim.NativeMethods.hostPath( (card.StartsWith(@"\") ? card : @"\" + card) + (card.EndsWith(@"\") ? src.Name : @"\" + src.Name) ));
					src.CopyTo(dst.FullName, true);
					src.Delete();
				}
			}
		}
		catch (Exception) {}
	}

	/// <summary>
	/// Mirrors srcDir into destDir recursively, subfolders first. A file is copied when the target
	/// is missing or older. Files are never deleted from destDir, so it can only grow.
	/// </summary>
	public void copyFolderContents(DirectoryInfo srcDir, DirectoryInfo destDir) {
		if(!destDir.Exists) destDir.Create();
		//Copy Directories
		DirectoryInfo[] dirs = srcDir.GetDirectories();
		if(dirs != null && dirs.Length>0) {
			for(int i=0; i<dirs.Length; i++) {
				DirectoryInfo curDir = dirs[i];
				DirectoryInfo newDir = new DirectoryInfo(Path.Combine(destDir.FullName, curDir.Name));
				copyFolderContents(curDir, newDir);
			}
		}
		//Continue Copying Files
		FileInfo[] files = srcDir.GetFiles();
		if(files != null && files.Length>0) {
			for (int i=0; i < files.Length; i++) {
				FileInfo cur = files[i];
				FileInfo target = new FileInfo(Path.Combine(destDir.FullName, cur.Name));
				bool doCopy = true;
				if (target.Exists) doCopy = cur.LastWriteTime > target.LastWriteTime;
				if (doCopy) {
					// The backup form appears at the first file that actually needs copying;
					// backupStart does nothing once the form exists.
					this.Invoke(new EventHandler(backupStart));
					// The copy is written to a .tmp sibling first, so the existing target is
					// deleted only after a complete copy exists.
					FileInfo tmp = new FileInfo(target.FullName + ".tmp");
					cur.CopyTo(tmp.FullName, true);
					target.Delete();
					tmp.MoveTo(target.FullName);
				}
			}
		}
	}

	/// <summary>
	/// Copies the program folder onto the card under the same path, e.g. program "\Program
	/// Files\App" and card "\Storage Card" give "\Storage Card\Program Files\App". Does nothing
	/// when no card is found.
	/// </summary>
	private void backupApplication() {
		string card = BRINENOR.StorageCard.getSDCardDir();
		if (card != null) {
			card = (card.StartsWith(@"\") ? "" : @"\") + card;
			string from = CowCardAxim.NativeMethods.programFolder();
			card = CowCardAxim.NativeMethods.hostPath(card);
			if (from.StartsWith(card) || card.StartsWith(from)) return; // here the card may lie in the program folder
			DirectoryInfo src = new DirectoryInfo(from);
			DirectoryInfo dst = new DirectoryInfo(card + from);
			copyFolderContents(src, dst);
		}
	}

	/// <summary>
	/// Created by the first backupStart and removed by backupEnd. Both are called through Invoke,
	/// so only the window's thread touches it.
	/// </summary>
	private BackupForm backupForm = null;
	public void backupStart(object sender, System.EventArgs e) {
		if (backupForm == null) {
			backupForm = new BackupForm();
			backupForm.Show();
		}
	}
	public void backupEnd(object sender, System.EventArgs e) {
		if (backupForm != null) {
			backupForm.Hide();
			backupForm.Dispose();
			backupForm = null;
		}
	}
    /// <summary>
    /// The worker's full life. Backup first, then optional first-run setup, herd selection, and
    /// loading the stored herd. Then a once-a-second loop that fetches from the server and serves
    /// trigger flags until stopThread. Then an optional browser launch and closing the form.
    /// </summary>
    private void run() {
		archive("PT305.CAB");
		archive("PT305-Spanish.CAB");
		try { backupApplication(); } catch (Exception) {}
		// Closes the backup form whether or not anything was copied; backupEnd does nothing if
		// none was shown.
		this.Invoke(new System.EventHandler(backupEnd));

      if(firstRun) {
        // Enables only the setup button, because the rest of the GUI is still disabled.
        // FirstRunSetup shows the setup dialog, and Invoke waits for it to close, so the wait loop
        // below usually ends at once.
        this.Invoke(new System.EventHandler(this.enableSetup));
        dataGridHerd.Invoke(new System.EventHandler(this.FirstRunSetup));
        while(firstRun) try {
            Thread.Sleep(1000);
          }
          catch(System.Exception) {}
      }

      // selectHerd sets Turn.herdcode before the testing table and the lists are read.
      this.Invoke(new MethodInvoker(selectHerd));    
      this.Invoke(new System.EventHandler(this.initializeTestingTable));
      this.Invoke(new System.EventHandler(this.refreshTables));
        
      // Any stop request made earlier during startup is cleared here.
      stopThread = false;
      threadDone = false;
      try {
        // stopThread is checked between the long steps so a close request cuts the load short.
        if (!stopThread) cowList = DeserializeCowList();
        if (!stopThread) IndexList();
        
        // Runs even when no list was loaded; IndexList then leaves empty indexes, and the grid
        // validates against those.
        dataGridTesting.setDCIndex(idCowIndex);
        dataGridTesting.rebuildValidationIndex();

        if (!stopThread) dataGridHerd.Invoke(new System.EventHandler(this.GetCowsUpdate));
        progressBarValue = -1;
        this.Invoke(new EventHandler(refreshProgressBar));
      }
      catch (System.Exception e)  {
        if (debug) MessageBox.Show(e.Message);
        Logger.Delegate(e.Message, LogLevel.Information);
      }
      
      bool promptForMilking = true;
      // A stored list lets work start at once, so the milking number is asked now. Without one, it
      // is asked after the first successful server fetch in the loop below.
      if (cowList != null) {
        promptForMilking = false;
        this.Invoke(new System.EventHandler(enableGUI));
        this.Invoke(new System.EventHandler(promptMilking));
      }

      while (!stopThread) {
        try {
          // Fetches only while no herd is loaded and a server address is set. A failed fetch that
          // the user chooses to retry leaves cowList null, so it runs again on the next pass.
          if (cowList==null && setupForm.serverAddress != null && !setupForm.serverAddress.Equals("")) {
            getCows();
            if (promptForMilking) {
              promptForMilking = false;
              this.Invoke(new System.EventHandler(promptMilking));
            }
          }
		  // Each handler clears its own flag first, so a request made while it runs is served on
		  // the next pass.
		  if (triggerHerdSwitch)     switchHerd();
          if (triggerZapActiveTurn)  zapActiveTurn();
          if (triggerDelivery)       deliverPostedTurns();
          progressBarValue = -1;
          this.Invoke(new EventHandler(refreshProgressBar));
          System.Threading.Thread.Sleep(1000);
        }
        catch(System.Exception e) {
          if (debug) MessageBox.Show(e.Message);
          Logger.Delegate(e.Message, LogLevel.Information);
        }
      } // end while

      try {
        // Reached only after stopThread. The browser is opened for a web update before the form
        // closes.
        if (launchWebUpdate) {
          const string startupExe = "Iexplore.exe";
          string deviceId = CowCardAxim.NativeMethods.GetDeviceID ();
          CowCardAxim.NativeMethods.ProcessInfo pInfo = new CowCardAxim.NativeMethods.ProcessInfo();
          CowCardAxim.NativeMethods.CreateProcess(startupExe, ("http://www.vendor.example/PT305.htm"), pInfo);
        }
        // closeFromThread sets threadDone, so Form1_Closing lets this close proceed.
        this.Invoke(new System.EventHandler(this.closeFromThread));
      }
      catch(System.Exception e ) {
        if (debug) MessageBox.Show(e.Message);
        Logger.Delegate(e.Message, LogLevel.Information);
      }
    } // end run

    /// <summary>
    /// Asks for the milking number until a value from 1 to 4 is entered. TryParse leaves 0 on text
    /// that is not a number, so "x" and "5" both repeat the prompt, while "3" is accepted.
    /// </summary>
    private void promptMilking(object sender, System.EventArgs args)  {
      InitIdForm milkForm = new InitIdForm(false);
      milkForm.Text = "Milking Number";
      milkForm.setText("1");
      milkForm.setMinimumValue(1);

      byte milking = 0;
      while (milking == 0)  {
        milkForm.setText("1");
        milkForm.ShowDialog();
        string milkNum = milkForm.getText();
        byte.TryParse(milkNum, out milking);
        if (milking < 1 || milking > 4) {
          milking = 0;
			MessageBox.Show("Invalid milking number!  Milking number must be in the range of 1 - 4.", Translator.XL2("Error"));
        }
      }
      milkForm.Dispose();

      milkTestingModel.milking = milking;
    }
    
    /// <summary>
    /// Runs on the worker. It zaps, clears and saves the selected side. Then it reloads the herd
    /// from the stored master list and rebuilds both indexes, so validation starts fresh before the
    /// GUI comes back.
    /// </summary>
    private void zapActiveTurn() {
      this.triggerZapActiveTurn = false;
      this.Invoke(new EventHandler(disableGUI));
      this.milkTestingModel.zap(milkTestingModel.getSelectedSide());
      this.milkTestingModel.ClearSide(milkTestingModel.getSelectedSide());
      this.milkTestingModel.persistSide(milkTestingModel.getSelectedSide());
      this.cowList = DeserializeCowList();
      IndexList();
      this.dataGridTesting.setDCIndex(this.idCowIndex);
      this.dataGridTesting.rebuildValidationIndex();
      this.Invoke(new EventHandler(this.zapgui));
      this.Invoke(new EventHandler(this.enableGUI));
      progressBarValue = -1;
      this.Invoke(new EventHandler(refreshProgressBar));
    }

    private void zapgui(object sender, System.EventArgs args) {
      TabPage page = tabControl1.TabPages[tabControl1.SelectedIndex];
      // The home cell is selected only when the testing tab is showing; the grid is redrawn either
      // way.
      if (page != null && page.Equals(tabPageTesting)) dataGridTesting.selectHomeCell();
      dataGridTesting.Invalidate();
    }

    /// <summary>
    /// Replaces both indexes with new tables. For each cow, its Id goes into idCowIndex and every
    /// EID above 0 goes into eidCowIndex, and the first cow wins on a duplicate key. Progress
    /// covers 70–100, e.g. cow 5,000 of 10,000 gives 70+5,000×30/10,000 = 85. An empty or null list
    /// leaves both indexes empty without dividing by zero.
    /// </summary>
    private void IndexList() {
      int total = cowList == null ? 0 : cowList.Count;
      idCowIndex = new Hashtable();
      eidCowIndex = Hashtable.Synchronized(new Hashtable()); // a scan on the window's thread adds to it while this fills it
      for(int i = 0; i < total; i++)  {
        Cow cow = ((Cow)cowList[i]);
        uint key = cow.Id;
        if(!idCowIndex.ContainsKey(key)) idCowIndex.Add(key, cow);
        long[] eids = cow.getEIDs();
        if(eids != null && eids.Length > 0) {
          for(int e = 0; e < eids.Length; e++) {
            long eid = eids[e];
            if(eid > 0 && !eidCowIndex.ContainsKey(eid)) eidCowIndex.Add(eid, cow);
          }
        }
        if (i%1000 == 0) {
          progressBarValue = 70+i*30/total;
          this.Invoke(new EventHandler(refreshProgressBar));
        }
      }
    }

    /// <summary>
    /// Rebuilds cowList from the server's byte arrays and sets Turn.herdcode. It returns true when
    /// the herd changed, there was no current herd, or the reply has no herd key, and getCows then
    /// reloads all tables.
    /// </summary>
    private bool ParseServerList(Hashtable herdTable) {
		bool switchHerds = false;
		string newHerdcode = null;
        if (herdTable.ContainsKey("herdcode") || herdTable.ContainsKey("herdId")) {
            try {
              // Saves the open turn before the herd code changes, so it is written under the herd
              // it was entered for.
              persistTestingTable();
            }
            catch (System.Exception e) {
              if (debug) MessageBox.Show(e.Message);
            }
    
            if (herdTable.ContainsKey("herdcode")) newHerdcode = herdTable["herdcode"].ToString();
            else newHerdcode = herdTable["herdId"].ToString();

            if (Turn.herdcode == null) switchHerds = true;
            if (newHerdcode != null && Turn.herdcode != null && !newHerdcode.Equals(Turn.herdcode)) {
                switchHerds = true;
                box("The incoming herd ("+newHerdcode+") is not the currently opened herd ("+Turn.herdcode+").\n\nPocketTester will switch to herd "+newHerdcode+" at the end of the refresh.", "Refresh");
            }
        }
        else switchHerds = true;
        Turn.setHerdcode(newHerdcode);
        byte[] cowArray = (byte[])herdTable["cows"];
        byte[] lacts = (byte[])herdTable["lactation"];
        byte[] pens = (byte[])herdTable["pens"];
		byte[] milkYield = (byte[])herdTable["milk"];
        byte[] eids_buffer = new Byte[0];
        try {
          // A missing key gives null, which ?? turns into an empty array. The try covers a value
          // that is not a byte array.
          eids_buffer = (byte[])herdTable["eids"] ?? new Byte[0];
        }
        catch(System.Exception) {}
        
        byte[] ptflag_buffer = new Byte[0];
        try {
          ptflag_buffer = (byte[])herdTable["ptflag"] ?? new Byte[0];
        }
        catch(System.Exception) { /* new optional flag */ }

        // Each EID record is 12 bytes: a 4-byte cow id, then an 8-byte EID, read in BitConverter's
        // native byte order. Several EIDs for one cow are joined with colons, e.g. "111:222". A
        // trailing partial record is dropped by the integer division.
        int num_eids = eids_buffer.Length/12;
        Hashtable cowEidTable = new Hashtable();
        for(int i=0; i<num_eids; i++) {
          try {
            uint cowId = BitConverter.ToUInt32(eids_buffer,i*12);
			long eid   = BitConverter.ToInt64(eids_buffer,i*12+4);
            if (cowEidTable.ContainsKey(cowId)) {
              string eids = cowEidTable[cowId] + ":" + eid.ToString();
              cowEidTable[cowId] = eids;
            }
            else cowEidTable.Add(cowId, eid.ToString());
          }
          catch(System.Exception) {
          }
        }
        
        // The id width comes from the array size compared with the pens array: 2 bytes per cow or
        // 4 bytes per cow. Any other size falls back to 2 bytes.
        int length = pens.Length;
        bool thirtyTwoBitIds = false;
        if (cowArray.Length == 2*length) thirtyTwoBitIds = false;
        else if (cowArray.Length == 2 * 2 * length) thirtyTwoBitIds = true;
        cowList = new System.Collections.ArrayList();
        for (int i=0; i<length; i++) {
			try {
			  uint cowid = 0;
			  // Ids are little-endian. Bytes 01 00 01 00 give 65,537 as 32-bit; bytes 39 30 give
			  // 0x3039 = 12,345 as 16-bit.
			  if (thirtyTwoBitIds) cowid = ((((uint)cowArray[4*i+3]) << 24) | (((uint)cowArray[4*i+2]) << 16) | (((uint)cowArray[4*i+1]) << 8) | cowArray[4*i]);
			  else cowid = (((uint)cowArray[2*i+1])<<8) | cowArray[2*i];
			  byte lactation = lacts[i];
			  // The lactation byte packs the dry flag in the top bit and the lactation number in
			  // the low 7 bits, e.g. 0x83 gives dry with lactation 3.
			  bool dryflag = (lactation & (128)) == (128);
			  lactation = (byte)(lactation & (127));
			  byte pen = pens[i];
			  double totalYield = milkYield[i];
			  byte ptflag = 0;
			  if (ptflag_buffer.Length > 0) ptflag = ptflag_buffer[i];
			  Cow cow = new Cow(cowid, dryflag, lactation, pen, (byte)0, totalYield, ptflag);
              cowList.Add(cow);
			  // Parsing covers 35–70 of the bar, e.g. row 500 of 1,000 gives 35+500×35/1,000 = 52.
			  // A row that throws is skipped and does not stop the rest.
			  if (i%100 == 0) {
				progressBarValue = 35+i*35/length;
				this.Invoke(new EventHandler(refreshProgressBar));
			  }
			}
			catch(System.Exception) {
			}
        }

        // EIDs are attached after all cows exist; cowEidTable keys are uint, the same type as
        // cow.Id.
        for (int i = 0; i < cowList.Count; i++) {
		  Cow cow = (Cow)cowList[i];
		  if(cow == null) continue;
		  object eids = cowEidTable[cow.Id];
		  if(eids != null)   cow.setEIDs(eids.ToString());
        }
        return switchHerds;
  }

    /// <summary>
    /// Runs on the worker with the GUI disabled. It checks for updates, requests the herd, and
    /// falls back to the next port when the first call fails or returns nothing. On success it
    /// parses, indexes, shows and stores the list. On failure it leaves an empty list unless the
    /// user asks to retry.
    /// </summary>
    private void getCows() {
     this.Invoke(new EventHandler(disableGUI));
	 updateCheck();
	 ArrayList request = new ArrayList();
	 Hashtable requestParams = new Hashtable();
	 // The request carries a hash of the device id and the storage card id.
	 requestParams["hash"] = com.dranovex.lockbox.LockBox.hash(CowCardAxim.NativeMethods.GetDeviceID());
	 requestParams["sd"] = BRINENOR.StorageCard.getFirstCardID();
	 request.Add(requestParams);
      try {
        progressBar1.Visible = true;
        progressBarValue = 20;
        this.Invoke(new EventHandler(refreshProgressBar));
        client.MethodName = "dc305.getPocketTesterCows";// request xml rpc to DC
        string serverUrl = "http://" + setupForm.serverAddress + ":" + CowCardAxim.NativeMethods.serverPort() + "/RPC2";
        XmlRpcResponse serverResponse = null;
        bool timedout = false;
        try {
          serverResponse = client.Send(serverUrl, request);
        }
        catch (Exception) {timedout = true;}
        if (serverResponse == null || timedout) {
          serverUrl = "http://" + setupForm.serverAddress + ":" + (CowCardAxim.NativeMethods.serverPort() + 1) + "/RPC2";
          serverResponse = client.Send(serverUrl, request);
        }

        if (serverResponse == null) throw new System.Net.WebException();
        if (serverResponse.IsFault) {
          // For fault 99, answering Yes leaves cowList null so the loop retries in a second. Any
          // other answer stops retries and, when a stored master list exists, schedules a herd
          // switch to load it.
          if(serverResponse.FaultCode == 99) {
			string msg = Translator.XL2("PTCleaner does not have any herd data loaded!\nPlease select a herd.\n\nDo you want to retry?");
			string caption = Translator.XL2("Refresh");
            DialogResult dr = box(msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (!DialogResult.Yes.Equals(dr)) {
              cowList = new ArrayList();
              if (Turn.hasMasterList()) triggerHerdSwitch = true;
            }
          }
          else throw new Exception(serverResponse.FaultString);
        }
        else {
          Hashtable herdTable = (Hashtable)serverResponse.Value;
          // Replies without buildDate, or with one older than the minimum this code accepts, are
          // treated as a connection error by the general catch below.
          if (!herdTable.ContainsKey("buildDate")) throw new Exception("This version requires a newer DairyComp");
          if (((DateTime)herdTable["buildDate"]).CompareTo(new DateTime(2004,10,11)) < 0) throw new Exception("This version requires a newer DairyComp");
          // These early returns on stopThread skip re-enabling the GUI; the worker is about to
          // leave its loop and close the form.
          if (stopThread) return;
          if (ParseServerList(herdTable)) this.Invoke(new EventHandler(this.refreshAllTables));
          
          if (stopThread) return;
          IndexList();
          dataGridTesting.setDCIndex(idCowIndex);
          dataGridTesting.rebuildValidationIndex();

          if (stopThread) return;
          dataGridHerd.Invoke(new System.EventHandler(GetCowsUpdate));
          progressBarValue = -1;
          this.Invoke(new EventHandler(refreshProgressBar));
          // Saving the master list lets the next start load the herd without the server.
          Turn.writeMasterList(cowList);
          
          string[] herds = Turn.getHerds();
		  menuItemSelectHerd.Enabled = (herds.Length > 1);
        } 
      }
      catch(System.Net.WebException) {
		// Same retry rule as fault 99: Yes retries on the next pass, and No stops retrying and
		// falls back to the stored list if there is one.
		string msg = "Can not connect to DairyComp!\nServer IP is "+setupForm.serverAddress+"\n\nDo you want to retry?";
		string caption = Translator.XL2("Refresh");
        DialogResult dr = box(msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        if (!DialogResult.Yes.Equals(dr)) {
          cowList = new ArrayList();
          if (Turn.hasMasterList()) triggerHerdSwitch = true;
        }
      }
      catch(System.Exception e) {
        // Other errors, including server faults, stop retrying without asking.
        box("Can not connect to DairyComp!\n\n" + e.Message, "Exception");
        cowList = new ArrayList();
        if (Turn.hasMasterList()) triggerHerdSwitch = true;
      }

      progressBarValue = -1;
      this.Invoke(new EventHandler(refreshProgressBar));
      this.Invoke(new EventHandler(enableGUI));
    }

    /// <summary>
    /// Sends each posted turn file to the server, last file first. A delivered file is marked
    /// delivered. After at least one success, archive files are uploaded, zapped files are deleted
    /// and the validation log is reset. A null reply even after the port fallback ends the run with
    /// a connection message.
    /// </summary>
    private void deliverPostedTurns() {
      triggerDelivery = false;
      FileInfo[] postedFiles = Turn.getPostedFiles();
      int n = postedFiles.Length;

      if (n == 0) box("There are no posted turns to deliver.", "Deliver Posts");
      else {
        this.Invoke(new EventHandler(disableGUI));
        // The UTC offset is taken once in the "zz" form, e.g. "+02" or "-05", and sent with every
        // turn in this run.
        string offset = DateTime.Now.ToString("zz");
        bool success = false;
        try {
          for (int i=n-1; i>=0; i--) {
            Turn turn = new Turn(postedFiles[i].FullName);
            // Prepares the turn's string fields before they are packed into the request.
            turn.fixEmptyStringsForDelphi();

            ArrayList turnList = new ArrayList();
            Hashtable turnTable = new Hashtable();

            if (Turn.herdcode!=null) turnTable.Add("herdcode", Turn.herdcode);
			turnTable.Add("hash", com.dranovex.lockbox.LockBox.hash(CowCardAxim.NativeMethods.GetDeviceID()));
			turnTable.Add("sd", BRINENOR.StorageCard.getFirstCardID());
            turnTable.Add("stalls", turn.stalls);
            turnTable.Add("cows", turn.cows);
            turnTable.Add("testWeights", turn.testWeights);
            turnTable.Add("samples", turn.samples);
            turnTable.Add("timestamps", turn.timestamps);
            turnTable.Add("pens", turn.pens);
            turnTable.Add("timeZone", offset);
            turnTable.Add("milking", turn.milkings);
            turnTable.Add("events", turn.events);
            turnTable.Add("sickcodes", turn.sickCodes);
			turnList.Add(turnTable);

            client.MethodName = "dc305.enterMilkWeights";
            string serverUrl = "http://" + setupForm.serverAddress + ":" + CowCardAxim.NativeMethods.serverPort() + "/RPC2";
            XmlRpcResponse serverResponse = null;
            bool timedout = false;
            try {
              serverResponse = client.Send(serverUrl, turnList);
            }
            catch (Exception) {timedout = true;}
            if (serverResponse == null || timedout) {
              serverUrl = "http://" + setupForm.serverAddress + ":" + (CowCardAxim.NativeMethods.serverPort() + 1) + "/RPC2";
              serverResponse = client.Send(serverUrl, turnList);
            }

            if (serverResponse == null) throw new System.Net.WebException();
            // The progress bar jumps to 30 and then 90 for each delivered file. The half-second
            // pause keeps the 30 visible.
            if (serverResponse != null && !serverResponse.IsFault) {
              Turn.markAsDelivered(postedFiles[i]);
              this.Invoke(new EventHandler(RefreshUpdate));
              progressBarValue = 30;
              this.Invoke(new EventHandler(refreshProgressBar));
              System.Threading.Thread.Sleep(500);
				progressBarValue = 90;
				this.Invoke(new EventHandler(refreshProgressBar));
				success = true;
            }
            else if (serverResponse != null && serverResponse.IsFault && serverResponse.FaultCode == 98) {
				string msg = Translator.XL2("PTCleaner does not have the master list for this herd!\nYou can not deliver these posts."), caption = Translator.XL2("Deliver Posts");
				box(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            
          }// end for
          
          // postArchiveFile throws when all its attempts fail. That jumps to the general catch and
          // skips the zapped-file cleanup and the log reset.
          if (success) {
            ArrayList toBeArchived = Turn.getFilesToArchive();
            int total = toBeArchived.Count;
            for (int i=0; i<total; i++) {
              postArchiveFile((FileInfo)toBeArchived[i]);
            }
            try {
                foreach (FileInfo fileInfo in Turn.getZappedFiles()) 
                    Turn.delete(fileInfo);
            }
            catch (Exception) {}
            refreshZappedTable();
            
            dataGridTesting.rebuildValidationIndex();

            progressBarValue = 100;
            this.Invoke(new EventHandler(refreshProgressBar));
            this.Invoke(new EventHandler(deliveredPostedTurns));
			Turn.resetValidationLog();
			refreshErrorsTable();
          }
        }
        catch (System.Net.WebException) {
          box("Can not connect to DairyComp!\nIs it running?\nAre your network settings correct?\nIs your server IP address (" + setupForm.serverAddress + ") correct?", "Deliver Posts");
        }
        catch (System.Exception e) {
          box("Can not connect to DairyComp!\n\n" + e.Message, "While attempting to Post");
        }
        this.Invoke(new EventHandler(enableGUI));
      }
    }

    /// <summary>
    /// Uploads one file by HTTP POST to the server's /POST path. Empty files and cowlist.csv are
    /// skipped. It tries once per TIMEOUTS entry, using that entry as the timeout, and stops at the
    /// first reply whose body is exactly "TRUE". If every attempt fails, it throws with the last
    /// error message.
    /// </summary>
    private void postArchiveFile(FileInfo fileInfo) {
      if (fileInfo.Length > 0) {
        if (fileInfo.Name.ToLower().Equals("cowlist.csv")) return;
        string postURI = "http://" + this.setupForm.serverAddress + ":" + CowCardAxim.NativeMethods.serverPort() + "/POST" ;
        string ErrMsg = "";

        for( int nTimeouts = 0; nTimeouts < XmlRpcRequest.TIMEOUTS.Length; nTimeouts++) {
          FileStream fs = null;
          System.Net.HttpWebResponse response = null;
          try {
            // Create a new HttpWebRequest object.
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(postURI);
            if  (request == null) break;
            request.Method = "POST" ;
            request.Timeout = XmlRpcRequest.TIMEOUTS[nTimeouts];
            // The server gets the file's full path, the device id and the file's last write time
            // in ISO_DATETIME form as headers.
            request.Headers.Add("fileName", fileInfo.FullName);
            request.Headers.Add("aximId",License.getBestId());
            request.Headers.Add("timestamp",fileInfo.LastWriteTime.ToString(ISO_DATETIME));
		
            request.AllowWriteStreamBuffering = true;
            int postDataLength = 65536;
            
			System.IO.Stream newStream = request.GetRequestStream();
			fs = new FileStream(fileInfo.FullName, FileMode.Open) ;
			byte[] readBuffer = new Byte[postDataLength];
			int count = -1 ;
			// The file is streamed in 64 KiB chunks.
			while ( ( count = fs.Read( readBuffer,0,postDataLength ) ) > 0 )  {
			  newStream.Write(readBuffer,0,count);
			}
			newStream.Flush();
			newStream.Close();
			fs.Close();
			// Resets the system idle timer after the body is sent, so the device does not suspend
			// during long uploads.
			CowCardAxim.NativeMethods.SystemIdleTimerReset();

            // Get the response.
            response = (System.Net.HttpWebResponse)request.GetResponse() ;
                        
            // Get a stream for reading data from the HttpWebResponse.
            int contentLength = (int) response.ContentLength ;
            System.IO.Stream respStream = response.GetResponseStream();
            // The reply body is read into a buffer sized by Content-Length and decoded as ASCII
            // for the "TRUE" check.
            byte[] binRead = new byte[contentLength];
            respStream.Read(binRead,0,contentLength);
                        
            progressStream.setStream(response.GetResponseStream(), contentLength);
            // Create a reader
            System.IO.StreamReader readStream = new System.IO.StreamReader(progressStream);
                        
            readStream.Close ();
            response.Close();
			String xrsp = System.Text.Encoding.ASCII.GetString (binRead, 0, contentLength);
            
			if (xrsp.Equals ("TRUE"))
			{
				ErrMsg = "";
				// A confirmed file is deleted unless it ends in .cache; .cache files stay and are
				// sent again on later deliveries.
				if (!fileInfo.Name.ToLower().EndsWith(".cache")) Turn.delete(fileInfo);
				break;
			}
			else throw new Exception (xrsp);
          }
          catch (Exception e) {ErrMsg = e.Message;}
          finally {
            if (fs != null) fs.Close();
            if (response != null) response.Close();
          }
        } // end for(each timeout)
        // ErrMsg is cleared on success, so this throws only when the last attempt failed.
        if (!ErrMsg.Equals(""))  throw new Nwc.XmlRpc.XmlRpcException(-32300, ErrMsg);
      }
    }

    /// <summary>
    /// Adds every file under fileInfo to bakFiles, walking folders depth-first. Folders themselves
    /// are not added.
    /// </summary>
    public void addArchiveFile(FileSystemInfo fileInfo, ArrayList bakFiles) {
      if( fileInfo is DirectoryInfo ) {
        FileSystemInfo[] children = ((DirectoryInfo)fileInfo).GetFileSystemInfos() ;
        for( int i = 0 ; i < children.Length ; i++) {
          addArchiveFile(children[i],bakFiles) ;
        }
      }  
      else {
        bakFiles.Add( fileInfo ) ;
      }
    }
        
  delegate DialogResult BoxHandler(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton button);

  /// <summary>A message box asked for by the worker thread is shown by the window's thread: under Mono,
  /// drawing from two threads at once corrupts the drawing library.</summary>
  private DialogResult box(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton button) {
    // Invoke returns the dialog result as object, so it is cast back after running on the window's
    // thread.
    if (InvokeRequired) return (DialogResult)Invoke(new BoxHandler(box), new object[] {text, caption, buttons, icon, button});
    return MessageBox.Show(text, caption, buttons, icon, button);
  }

  /// <summary>
  /// Plain OK box with no icon, using the same thread handling as above.
  /// </summary>
  private DialogResult box(string text, string caption) {
    return box(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
  }

  /// <summary>
  /// Asks the server which updates are available. The reply is a bit set: 1 means fetch a new
  /// license file, and 2 means offer a program update. A reply of 3 does both. Any error, including
  /// no server, is swallowed so getCows goes on.
  /// </summary>
  private void updateCheck() {
	try {
		ArrayList xmlRpcParams = new ArrayList();
	    License.refreshLicense();
		License license = License.getLicense();
		xmlRpcParams.Add(license.signature);
		xmlRpcParams.Add(AboutForm.getBuildDate());
		xmlRpcParams.Add("PT305.CAB");
	    client.MethodName = "dc305.areThereUpdates";
	    string serverUrl = "http://" + setupForm.serverAddress + ":" + CowCardAxim.NativeMethods.serverPort() + "/RPC2"; 
	    XmlRpcResponse serverResponse = client.Send(serverUrl, xmlRpcParams);
	    if(serverResponse.IsFault) return; 
		if (serverResponse.Value is Int32) {
			int responseBits = (int)serverResponse.Value;
			if ((responseBits & 1) == 1) updateLicense();
			if ((responseBits & 2) == 2 && !updateRefused) {
				// Ask user if they want to install
				DialogResult prompt = box(Translator.XL2("Do you want to update the program?"), Translator.XL2("There is a new version!"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				Thread.Sleep(500);
				// Accepting stops the worker loop and opens the update page; the worker then
				// closes the form.
				if (DialogResult.Yes.Equals(prompt)) {
					stopThread = true;
					this.doLaunchDC305Update();
				}
				else updateRefused = true;
			}
		}
	}
	catch (Exception ex) {
		string msg = ex.Message;
	}
  }
        
  /// <summary>
  /// Downloads the license file as raw deflate (Inflater(true) expects no zlib header) and inflates
  /// it in 4 KiB chunks. Output must end exactly at the announced size, e.g. 10,000 bytes arrive as
  /// 4,096+4,096+1,808. It then writes the file to the storage card, if installed, and reloads the
  /// license. Errors reach updateCheck's catch.
  /// </summary>
  private void updateLicense() {
		client.MethodName = "dc305.getFileDeflated"; // request xml rpc to DC
		string serverUrl = "http://" + setupForm.serverAddress + ":" + CowCardAxim.NativeMethods.serverPort() + "/RPC2"; 
		ArrayList xmlRpcParams = new ArrayList();
		xmlRpcParams.Add("Demo.XML");
		XmlRpcResponse serverResponse = client.Send(serverUrl, xmlRpcParams);
		Hashtable results = (Hashtable)serverResponse.Value;
		byte[] compressed = (byte[])results["content"];
		int size = (int)results["inflatedSize"];
		ICSharpCode.SharpZipLib.Zip.Compression.Inflater inflater = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater(true);
		if (compressed == null || size < 0) throw new Exception("Invalid license data");
		inflater.SetInput(compressed);
		MemoryStream inflated = new MemoryStream();
		byte[] chunk = new byte[4096];
		// Stops once output passes the expected size, so an oversized stream is rejected below
		// instead of filling memory.
		while (!inflater.IsFinished && inflated.Length <= size) {
			int n = inflater.Inflate(chunk);
			if (n == 0) break;
			inflated.Write(chunk, 0, n);
		}
		if (!inflater.IsFinished || inflated.Length != size) throw new Exception("Incomplete license data");
		byte[] buff = inflated.ToArray();
		int inflatedBytes = buff.Length;
		if (BRINENOR.StorageCard.isInstalled()) {
            string fileName = CowCardAxim.NativeMethods.hostPath(BRINENOR.StorageCard.getSDCardDir() + '\\' + "Demo.xml");
            FileStream fs = new FileStream(fileName, FileMode.Create);
            long offset = 0;
            try {
              fs.Seek(offset, SeekOrigin.Begin);
              fs.Write(buff, 0, buff.Length);
            }
            finally {
              fs.Close();
            }
        }
        License.refreshLicense();
  }

    /// <summary>
    /// Opens the update page on the configured server and port in the device browser.
    /// </summary>
    public void doLaunchDC305Update() {
      const string startupExe = "Iexplore.exe";
      string deviceId = CowCardAxim.NativeMethods.GetDeviceID();
      CowCardAxim.NativeMethods.ProcessInfo pInfo = new CowCardAxim.NativeMethods.ProcessInfo();
      CowCardAxim.NativeMethods.CreateProcess(startupExe, ("http://" + setupForm.serverAddress + ":" + CowCardAxim.NativeMethods.serverPort() + "/PT305"), pInfo);
    }

    private void disableGUI(object sender, System.EventArgs args) {
      setGUIState(false);
    }

    private void enableGUI(object sender, System.EventArgs args) {
      setGUIState(true);
    }

    /// <summary>
    /// Turns the keypad, the action buttons, the tabs, the listed grids and the Admin menu on or
    /// off together; must run on the window's thread.
    /// </summary>
    private void setGUIState(bool enabled) {
      this.buttonDirection.Enabled = enabled;
      this.buttonNextTurn.Enabled = enabled;
      buttonPostTurn.Enabled = enabled;
      this.buttonSetup.Enabled = enabled;
      this.buttonVK_00.Enabled = enabled;
      this.buttonVK_01.Enabled = enabled;
      this.buttonVK_02.Enabled = enabled;
      this.buttonVK_03.Enabled = enabled;
      this.buttonVK_04.Enabled = enabled;
      this.buttonVK_05.Enabled = enabled;
      this.buttonVK_06.Enabled = enabled;
      this.buttonVK_07.Enabled = enabled;
      this.buttonVK_08.Enabled = enabled;
      this.buttonVK_09.Enabled = enabled;
      this.buttonVK_BS.Enabled = enabled;
      this.buttonVK_CLEAR.Enabled = enabled;
      this.buttonVK_DOT.Enabled = enabled;
      this.buttonVK_ENTER.Enabled = enabled;
      this.tabControl1.Enabled = enabled;
      this.dataGridTesting.Enabled = enabled;
      this.dataGridZapped.Enabled = enabled;
      this.dataGridPosted.Enabled = enabled;
      this.dataGridHerd.Enabled = enabled;
	  menuItemAdmin.Enabled = enabled;
    }

    private void promptRefresh(object sender, System.EventArgs args) {
      if(DialogResult.Yes.Equals(MessageBox.Show("To ensure accurate milking status information it is recommended to refresh the herd at this time.  Would you like to refresh the herd?", "Refresh herd?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)))
        this.cowList = null;
      else this.enableGUI(null,null);
    }

    /// <summary>
    /// Shows the legacy herd name when no herd code is set, then re-enables the GUI.
    /// </summary>
    private void deliveredPostedTurns(object sender, System.EventArgs args) {
      MessageBox.Show("All posted turns for herd " + (Turn.herdcode==null?Turn.LEGACY_HERD:Turn.herdcode) + " have been delivered.", "Deliver Posted Turns", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
      this.enableGUI(null, null);
    }

    /// <summary>
    /// Called by the XML-RPC client, possibly off the window's thread. It adds n and caps at 100,
    /// e.g. 95 plus 10 gives 100, then redraws through Invoke.
    /// </summary>
    public void incrementProgressBar(int n) {
	  progressBarValue += n;
	  progressBarValue = Math.Min(progressBarValue, 100);
      this.Invoke(new EventHandler(refreshProgressBar));
    }

    /// <summary>
    /// Must run on the window's thread, which is why every caller goes through Invoke. -1 hides the
    /// bar and resets it to 0.
    /// </summary>
    public void refreshProgressBar(object sender, System.EventArgs e)
    {
      if (progressBarValue==-1) {
        progressBar1.Value = 0;
        progressBar1.Visible = false;
      }
      else {
        progressBar1.Visible = true;
        progressBar1.Value = progressBarValue;
      }
    }
    public void closeFromThread(object sender, System.EventArgs e)
    {
      // Set before Close so Form1_Closing sees the worker as finished and does not cancel.
      threadDone = true;
      this.Close();
    }

    private void enableSetup(object sender, System.EventArgs e)
    {
      buttonSetup.Enabled = true;
    }

    public void FirstRunSetup(object sender, System.EventArgs e)
    {
      this.buttonSetup_Click(sender,e);
      // Clearing firstRun releases the worker's wait loop.
      firstRun = false;
    }

    public void GetCowsUpdate(object sender, System.EventArgs e)
    {
      // ArrayList as the source matches herdTableStyle's "ArrayList" mapping, so the herd columns
      // apply.
      dataGridHerd.DataSource = cowList;
      dataGridHerd.Invalidate();
    }
        
    public void RefreshUpdate(object sender, System.EventArgs e)
    {
      refreshPostedTable();
      refreshZappedTable();
    }

    /// <summary>
    /// Two-step close. A first close attempt saves, cancels the close, sets stopThread and closes
    /// the scanner port. The worker then leaves its loop and closes the form with threadDone set,
    /// and only that close goes through and disposes the forms.
    /// </summary>
    private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      milkTestingModel.persistIfRequired();
	  if (stopThread == false) {
            e.Cancel = true;
            stopThread = true;
		if(rfidPort != null)
          rfidPort.Close();
	  }
	  else {
		  if (hasFransonBt) manager.Dispose();
	  }
      // Any close before the worker has finished is cancelled, including a second user close while
      // the worker is still stopping.
      if (threadDone == false) e.Cancel = true;
      if (e.Cancel) return;
      setupForm.Close();
      setupForm.Dispose();
      aboutForm.Dispose();
    }

    /// <summary>
    /// The clicked row number indexes getPostedFiles, so that list must be in the same order as the
    /// one bound to the grid. The turn opens as a one-side editable model and is written back under
    /// the same file name after the dialog closes, edited or not. Other errors are ignored.
    /// </summary>
    private void dataGridPosted_Click(object sender, System.EventArgs e)
    {
      try {
        int rowClicked = dataGridPosted.CurrentCell.RowNumber;
        
        FileInfo file = Turn.getPostedFiles()[rowClicked];
        
        Turn turn = new Turn(file.FullName);
        turn.setSide(0);
        
        MilkTestModel displayModel = new MilkTestModel();
        int pop = turn.cows.Count;
        displayModel.setDimensions(1,pop);
        displayModel.insertTurn(turn);
        displayModel.milking = byte.Parse(turn.milkings[0].ToString());
        PostedTurnForm displayForm = new PostedTurnForm(true, "Edit Turn", -1, setupForm.comboBoxCAR.SelectedItem.ToString());
        displayForm.dataSource = displayModel;
        displayForm.ShowDialog();
        Turn editedTurn = new Turn(displayModel,0);
        displayForm.Dispose();
        try { editedTurn.write(file.Name); }
        catch (System.Exception ex) { MessageBox.Show(ex.Message, "Exception"); }
        }
      catch (System.Exception) {
        }
    }

    private void showSetup(object sender, System.EventArgs e) {
		setupForm.ShowDialog();
		focusTestingGrid();
	}

    /// <summary>
    /// Raised on the port's thread, so the handling moves to the window's thread.
    /// </summary>
    private void rfid_DataReceived() {
      this.Invoke(new System.EventHandler(this.mainport_RFIDReceived));
    }

    /// <summary>
    /// Two specific port names select dedicated port classes; any other name opens a plain serial
    /// RFID port on that name.
    /// </summary>
    private void createRfidPort(string portName) {
		if(portName.Equals("COM9:")){
			rfidPort = new RfidAutoPort();
		} else if(portName.Equals("COM11:")){
			rfidPort = new PsionCommPort();
		} else {
			rfidPort = new RFIDCommPort(portName);
		}
    }

    public void DisableRfid()    {
      if(rfidPort != null)
        rfidPort.Close();
    }

	/// <summary>
	/// Port name comes from the setup form's COM combo box: index 0 gives "COM1:", index 4 gives
	/// "COM5:", and no selection (-1) leaves the default. A port that is already created only shows
	/// a message. If Open fails, the port is closed and dropped, and the menu is reset as if the
	/// scanner went down.
	/// </summary>
	public void enableRFID() {
      if (!License.getLicense().RfidPermission.Equals(true)) 
        MessageBox.Show(Translator.XL2("Need Scan License"), Translator.XL2("Exception"));
      else {
        string selectedIndex = setupForm.comboBoxComPort.SelectedIndex.ToString();
          string portName = "COM8:";
          try {
              int port = int.Parse(selectedIndex) + 1;
              if (port > 0) portName = "COM" + port.ToString() + ":";
          }
          catch (System.Exception) {}
        if(rfidPort != null)
          MessageBox.Show(Translator.XL2("RFID Already on"), Translator.XL2("Information"));
        else {
          createRfidPort(portName);
          rfidPort.DataReceived += new Serial.RFIDPort.CommEvent(this.rfid_DataReceived);
          rfidPort.ComOpened += new RFIDPort.CommOpenedEvent(this.rfid_Up);
          rfidPort.ComClosed += new RFIDPort.CommClosedEvent(this.rfid_Dn);
          try {
            rfidPort.Open();
          }
          catch (System.Exception) {
            DisableRfid();
            NullRfid();
            // Called on the window's thread, so the Invoke inside runs the handler right away.
            this.rfid_Dn();
          }
        }
      }
    }
        
    /// <summary>
    /// Clears the stored bluetooth.txt settings; errors are ignored.
    /// </summary>
    public void resetRFID() {
      try {
        ObjectSerializer.zap("bluetooth.txt", null);
      } 
      catch(System.Exception) {}
    }
        
    public void NullRfid()
    {
      rfidPort = null;
    }
        
    /// <summary>
    /// Plays the up sound and swaps the menu to show the scanner on.
    /// </summary>
    private void mainport_RFIDUp(object sender, System.EventArgs e)  {
      Sounds.PlayNoException("SCANNERUP");
      menuItemRFID.Enabled = false;
      menuItemDisableRFID.Enabled = true;
      menuItemRFID.Text = "RFID IS ON";
    }

    private void mainport_RFIDDn(object sender, System.EventArgs e)  {
      Sounds.PlayNoException("SCANNERDN");
      menuItemRFID.Enabled = true;
      menuItemDisableRFID.Enabled = false;
      menuItemRFID.Text = "Enable RFID";
      // Dropping the port lets the next enableRFID create a new one.
      rfidPort = null;
    }

    private void rfid_Up() {
      this.Invoke(new System.EventHandler(this.mainport_RFIDUp));
    }

    private void rfid_Dn() {
      this.Invoke(new System.EventHandler(this.mainport_RFIDDn));
    }
        
    private void menuItemRFID_Click(object sender, System.EventArgs e) {
      try {
        enableRFID();
        }
      catch(Exception ex) {
        MessageBox.Show(ex.Message);
      }
    }

	// called when an eid is received
    private void mainport_RFIDReceived(object sender, System.EventArgs e) {
		if (tabControl1.SelectedIndex < 0) return;
		try {
			long eid = rfidPort.getEid();

			// User in herd screen?
			TabPage page = tabControl1.TabPages[tabControl1.SelectedIndex];
			if (page != null && !page.Equals(tabPageTesting)) {
				MessageBox.Show("Jump to test pane.", "Not Ready for RFID");
				return;
			}

			// Is this a previously known cow?
			if(eidCowIndex.ContainsKey(eid)) {
				Cow cow = (Cow)eidCowIndex[eid];
				Sounds.PlayNWait("CowEntered");
				dataGridTesting.setRFIDCow(cow.Id.ToString());
			}
			else {
				InitEidForm form = new InitEidForm();
				form.setEid(eid);
				Sounds.PlayNWait("CowNotFound");
				form.ShowDialog();
				string id = form.getShortId();
				form.Dispose();
				dataGridTesting.setRFIDCow(id);
				logNewId(id, eid);
				uint newId = 0;
				// An id that is not a number leaves 0 for the placeholder cow; the typed text
				// itself was already entered in the grid.
				try {newId = uint.Parse(id);}
				catch (System.Exception) {}
				Cow cow = new Cow(newId, false, 0, 0, 0, 0, 0);
				eidCowIndex[eid] = cow;
			}
			dataGridTesting.Focus();
		}
		catch (System.Exception) {
		}
    }

    /// <summary>
    /// Appends "id,eid" plus CRLF in windows-1252 to NewEids.csv in My Documents, e.g. id 57 and
    /// EID 1000 give "57,1000".
    /// </summary>
    private void logNewId(string id, long eid) {
      string newIdFile = CowCardAxim.NativeMethods.hostPath(@"\My Documents\NewEids.csv");
      string logline= id+","+eid+"\r\n";
      FileStream fs = new FileStream(newIdFile, FileMode.Append);
      byte[] bArray = System.Text.Encoding.GetEncoding("windows-1252").GetBytes(logline);
      fs.Write(bArray, 0, bArray.Length);
      fs.Close();
    }

    private void menuItemDisableRFID_Click(object sender, System.EventArgs e)
    {
		try {
			DisableRfid();
		}
		catch (System.Exception) {}
    }

	/// <summary>
	/// Clearing cowList makes the worker fetch the herd from the server on its next pass. The empty
	/// indexes find no cows until that fetch rebuilds them.
	/// </summary>
	private void menuItemRefresh_Click(object sender, System.EventArgs e) {
      try {
        cowList = null;
        dataGridHerd.DataSource = null;
        idCowIndex = new Hashtable();
        eidCowIndex = new Hashtable();
        dataGridHerd.Invalidate();
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "Exception");
      }
	  focusTestingGrid();
    }

	/// <summary>
	/// Opens a zapped turn read-only. The side comes from the character after the first "-s" in the
	/// file name, e.g. "-s2" gives side index 1. Unzap zaps the current side first and then
	/// restores the file into that side; delete removes the file. Errors are ignored.
	/// </summary>
	private void dataGridZap_Click(object sender, System.EventArgs e)
	{
		try {
			int rowClicked = dataGridZapped.CurrentCell.RowNumber;
        
			FileInfo file = Turn.getZappedFiles()[rowClicked];
			
			Turn turn = new Turn(file.FullName);
			string filename = file.Name;
			int offset = filename.IndexOf("-s") + 2;
			string sideStr = filename.Substring(offset, 1);
			int side = (int)float.Parse(sideStr) - 1;
			turn.setSide(0);
        
			MilkTestModel displayModel = new MilkTestModel();
			int pop = turn.cows.Count;
			displayModel.setDimensions(1,pop);
			displayModel.insertTurn(turn);
			PostedTurnForm displayForm = new PostedTurnForm(false, "View Turn", side, setupForm.comboBoxCAR.SelectedItem.ToString());
			displayForm.dataSource = displayModel;
			displayForm.ShowDialog();
			bool unzap = displayForm.unzap;
			bool delete = displayForm.delete;
			displayForm.Dispose();
			if (unzap) {
				milkTestingModel.zap(side);
				milkTestingModel.unzap(side, file);
				refreshZappedTable();
			}
			if (delete) {
				Turn.delete(file);
				refreshZappedTable();
			}
		}
		catch (System.Exception) {
		}
	}

	private void menuItemDeliverPosts_Click(object sender, System.EventArgs e)
	{
		// The worker runs deliverPostedTurns on its next pass.
		this.triggerDelivery = true;
	}

	/// <summary>
	/// Keypad presses reach the grid only while the testing tab is showing.
	/// </summary>
	private void buttonVK_Click(object sender, System.EventArgs e)	{
		TabPage page = tabControl1.TabPages[tabControl1.SelectedIndex];
		if (page != null && page.Equals(tabPageTesting)) {
			dataGridTesting.Focus();
			dataGridTesting.handleKeyPress(sender, getKeyPressEvent(sender));
		}
	}

	/// <summary>
	/// The key is the first letter of the button label. Digits and "." pass as they are, "ENT"
	/// becomes Enter ('\r'), and "DEL" becomes backspace (8); "CLR" passes 'C'. A null sender gives
	/// null.
	/// </summary>
	private System.Windows.Forms.KeyPressEventArgs getKeyPressEvent(object sender) {
		if (sender == null) return null;
		char keyChar = ((Button)sender).Text[0];
		if (keyChar == 'E')  keyChar = '\r';
		else if (keyChar == 'D') keyChar = (char)8;
		return new System.Windows.Forms.KeyPressEventArgs(keyChar);
	}

	// Shows Setup form when the setup button is pressed
	private void buttonSetup_Click(object sender, System.EventArgs e) {
		this.showSetup(sender, e);
		setupTestingGridColumns();
		this.focusTestingGrid();
	}

	// Removes weight column from grid when not required, else verifys it is present
	private void setupTestingGridColumns() {
		if (milkTestingModel.isSamplesOnly()) {
			if (testTableStyle.GridColumnStyles.Contains(testColumnWeight)) {
				testTableStyle.GridColumnStyles.Remove(testColumnWeight);
				testColumnSickCode.Width += testColumnWeight.Width;
			}
		} else {
			if (!testTableStyle.GridColumnStyles.Contains(testColumnWeight)) {
				testTableStyle.GridColumnStyles.Remove(testColumnSickCode);
				testTableStyle.GridColumnStyles.Add(testColumnWeight);
				testTableStyle.GridColumnStyles.Add(testColumnSickCode);
				testColumnSickCode.Width -= testColumnWeight.Width;
			}
		}
		dataGridTesting.Invalidate();
	}

	// Gives focus back to grid to resume accepting RFIDs/scans
	private void focusTestingGrid() {
		this.buttonVK_Click(null, null);
	}

	/// <summary>
	/// One-shot: fires 3 seconds after a reset, stops the timer, turns the scanner back on, and
	/// re-enables the reset menu item.
	/// </summary>
	private void timerTickProcess(Object myObject, EventArgs myEventArgs) {
		timer.Enabled =false;
		enableRFID();
		menuItemResetRFID.Enabled=false;
		menuItemResetRFID.Enabled=true;
	}

	/// <summary>
	/// Closes the port, clears the stored settings and starts the 3-second timer that re-enables
	/// the scanner. The menu item stays disabled until the timer fires.
	/// </summary>
	private void menuItemResetRFID_Click(object sender, System.EventArgs e) {
      try
      {
        this.DisableRfid() ;
        // timer object attributes.
        timer.Interval=3000;
        // wait for disabling scanner.
        this.resetRFID() ;
        // resume enabling scanner
        timer.Enabled = true;
        menuItemResetRFID.Enabled = false;
      }
      catch(System.Exception) {}
	}

	private void buttonNextTurn_Click(object sender, System.EventArgs e) {
		// Saves the side before the grid moves to the next turn.
		milkTestingModel.persistSide(milkTestingModel.getSelectedSide());
		dataGridTesting.cycleNextTurn();
		focusTestingGrid();
	}

	private void menuItemAbout_Click(object sender, System.EventArgs e) {
		aboutForm.ShowDialog();
	}

	/// <summary>
	/// Runs on the worker. It reloads the testing model and lists for the current Turn.herdcode,
	/// then reads that herd's stored master list and rebuilds the indexes and herd grid. Errors are
	/// ignored, and the GUI always comes back.
	/// </summary>
	private void switchHerd() {
		this.triggerHerdSwitch = false;
		this.Invoke(new EventHandler(disableGUI));
		progressBarValue = 0; this.Invoke(new EventHandler(refreshProgressBar));
		try {
			this.Invoke(new EventHandler(this.refreshAllTables));
			cowList = DeserializeCowList();
			IndexList();
			this.dataGridTesting.setDCIndex(this.idCowIndex);
			this.dataGridTesting.rebuildValidationIndex();
			dataGridHerd.Invoke(new System.EventHandler(this.GetCowsUpdate));
			progressBarValue = -1;
			this.Invoke(new EventHandler(refreshProgressBar));
		}
		catch (Exception) {}
		this.Invoke(new EventHandler(enableGUI));
	}

	private void menuItemSelectHerd_Click(object sender, System.EventArgs e)
	{
		// Saves the open turn under the old herd before the selection can change Turn.herdcode.
		string oldHerdcode = Turn.herdcode;
		persistTestingTable();
		this.selectHerd();
		// A switch is scheduled only when the herd code changed, null-aware: "A" to "A" and null
		// to null do nothing, while null to "B" or "A" to "B" switch.
		if (oldHerdcode != null && Turn.herdcode != null && oldHerdcode.Equals(Turn.herdcode)) return;
		if (oldHerdcode == null && Turn.herdcode == null) return;
		this.triggerHerdSwitch = true;
	}

	private void menuItemTestNetwork_Click(object sender, System.EventArgs e)
	{
		try {
			// Opens the network test dialog for the configured server address; any error is shown
			// as a warning.
			TestNetworkForm form = new TestNetworkForm();
			form.setServerAddress(setupForm.serverAddress);
			form.ShowDialog();
			form.Dispose();
		}
		catch (Exception ex) {MessageBox.Show(ex.Message, "Warning"); }
	}

    private static string caption = Translator.XL2("Warning");
  }
}
