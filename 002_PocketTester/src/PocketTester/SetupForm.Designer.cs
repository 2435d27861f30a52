using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace PocketTester
{
    #region Windows Form Includes
    partial class SetupForm : System.Windows.Forms.Form
    {
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
        private MainMenu mainMenu1;
        private Button buttonDone;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private Label label3;
        private Label label4;
        private TextBox textBoxStartingStall;
        private Label label5;
        private CheckBox checkBox2DigitAutoAdvance;
        private CheckBox checkBox2DigitWeightMinimum;
        private TextBox textBoxNumberSides;
        private Label labelNumberSides;
        private TextBox textBoxMaxWt;
        private Label labelMaxWt;
        private CheckBox checkBoxValidateCows;
        private TextBox textBoxNumberStalls;
        private Label labelCARCodes;
        private Label labelNumberStalls;

        
        #endregion

        private TabPage tabPageSampling;
        private CheckBox checkBoxAssignSamplesToAllStalls;
        private CheckBox checkBoxSamplesOnly;
        private CheckBox checkBoxDoNotSampleSickCows;

        public TextBox textBoxCustom;

        public ComboBox comboBoxServer;
        public ComboBox comboBoxComPort;
        private Label label1;
        private Label label2;
        private Label labelWirelessIp;

        public string serverAddress = CowCardAxim.NativeMethods.getUSBServerAddress();
        public string rfidport = "COM7";

        private string persistedSetupValues = "";

        private string[] fields;

        MilkTestModel model;
        MilkGrid grid;

        private bool updatedStallNumbering = false;

        private bool loading = false;

        public Label label6;
        public ComboBox comboBoxCAR;

        public bool firstRun = false;

        private static string[] defaultServers = new string[] { "USB", "Wireless IP" };

        public SetupForm(MilkTestModel model, MilkGrid grid)
        {
            InitializeComponent();

            comboBoxServer.Items.Add(Translator.XL2(defaultServers[0]));
            comboBoxServer.Items.Add(Translator.XL2(defaultServers[1]));
            this.comboBoxServer.SelectedIndex = 0;

            comboBoxComPort.SelectedIndex = 8;
            
            this.model = model;
            this.grid = grid;

            try
            {
                FileInfo settingsFile = getSettingsFile();
                if(settingsFile.Exists)
                {
                    firstRun = false;
                    StreamReader sr = new StreamReader(settingsFile.FullName);
                    String line = sr.ReadLine();
                    sr.Close();

                    fields = line.Split('~');
                }
                else 
                {
                    firstRun = true;
                }
            }
            catch (Exception e)
            {
            }

            if (comboBoxCAR.SelectedIndex == -1)
                comboBoxCAR.SelectedIndex = 0;

            
            parsePersistedValues();
            grid.set2DigitAutoAdvance(checkBox2DigitAutoAdvance.Enabled && checkBox2DigitAutoAdvance.Checked);
            grid.set2DigitWeightMinimum(checkBox2DigitWeightMinimum.Enabled && checkBox2DigitWeightMinimum.Checked);

            try
            {
                int max = Int32.Parse(this.textBoxMaxWt.Text);
                grid.setMaxWeight(max);
            }
            catch (Exception e)
            {
                this.textBoxMaxWt.Text = "25";
                grid.setMaxWeight(25);
            }
            grid.setValidatingCows(this.checkBoxValidateCows.Checked);
            grid.setCAR(comboBoxCAR.SelectedItem.ToString());
            model.setSamplesOnly(checkBoxSamplesOnly.Checked);

            label2.Text = Translator.XL2(label2.Text);
            labelWirelessIp.Text = Translator.XL2(labelWirelessIp.Text);
            defaultServers[0] = Translator.XL2(defaultServers[0]);
            defaultServers[1] = Translator.XL2(defaultServers[1]);
            buttonDone.Text = Translator.XL2(buttonDone.Text);
            checkBox2DigitAutoAdvance.Text = Translator.XL2(checkBox2DigitAutoAdvance.Text);
            checkBox2DigitWeightMinimum.Text = Translator.XL2(checkBox2DigitWeightMinimum.Text);
            checkBoxValidateCows.Text = Translator.XL2(checkBoxValidateCows.Text);
            checkBoxSamplesOnly.Text = Translator.XL2(checkBoxSamplesOnly.Text);
            labelMaxWt.Text = Translator.XL2(labelMaxWt.Text);
            labelCARCodes.Text = Translator.XL2(labelCARCodes.Text);
            labelNumberSides.Text = Translator.XL2(labelNumberSides.Text);
            labelNumberStalls.Text = Translator.XL2(labelNumberStalls.Text);
           
        }

        /// <summary>
        /// Clean up any resources being used.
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
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.buttonDone = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.comboBoxCAR = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxStartingStall = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.checkBox2DigitAutoAdvance = new System.Windows.Forms.CheckBox();
            this.checkBox2DigitWeightMinimum = new System.Windows.Forms.CheckBox();
            this.textBoxNumberSides = new System.Windows.Forms.TextBox();
            this.labelNumberSides = new System.Windows.Forms.Label();
            this.textBoxMaxWt = new System.Windows.Forms.TextBox();
            this.labelMaxWt = new System.Windows.Forms.Label();
            this.checkBoxValidateCows = new System.Windows.Forms.CheckBox();
            this.textBoxNumberStalls = new System.Windows.Forms.TextBox();
            this.labelCARCodes = new System.Windows.Forms.Label();
            this.labelNumberStalls = new System.Windows.Forms.Label();
            this.tabPageSampling = new System.Windows.Forms.TabPage();
            this.label6 = new System.Windows.Forms.Label();
            this.checkBoxDoNotSampleSickCows = new System.Windows.Forms.CheckBox();
            this.checkBoxAssignSamplesToAllStalls = new System.Windows.Forms.CheckBox();
            this.checkBoxSamplesOnly = new System.Windows.Forms.CheckBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.labelWirelessIp = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxCustom = new System.Windows.Forms.TextBox();
            this.comboBoxServer = new System.Windows.Forms.ComboBox();
            this.comboBoxComPort = new System.Windows.Forms.ComboBox();
            // 
            // buttonDone
            // 
            this.buttonDone.Location = new System.Drawing.Point(3, 165);
            this.buttonDone.Size = new System.Drawing.Size(72, 20);
            this.buttonDone.Text = "Done";
            this.buttonDone.Click += new System.EventHandler(this.buttonDone_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPageSampling);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(240, 161);
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.Color.SteelBlue;
            this.tabPage1.Controls.Add(this.comboBoxCAR);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.textBoxStartingStall);
            this.tabPage1.Controls.Add(this.label5);
            this.tabPage1.Controls.Add(this.checkBox2DigitAutoAdvance);
            this.tabPage1.Controls.Add(this.checkBox2DigitWeightMinimum);
            this.tabPage1.Controls.Add(this.textBoxNumberSides);
            this.tabPage1.Controls.Add(this.labelNumberSides);
            this.tabPage1.Controls.Add(this.textBoxMaxWt);
            this.tabPage1.Controls.Add(this.labelMaxWt);
            this.tabPage1.Controls.Add(this.checkBoxValidateCows);
            this.tabPage1.Controls.Add(this.textBoxNumberStalls);
            this.tabPage1.Controls.Add(this.labelCARCodes);
            this.tabPage1.Controls.Add(this.labelNumberStalls);
            this.tabPage1.Location = new System.Drawing.Point(0, 0);
            this.tabPage1.Size = new System.Drawing.Size(240, 138);
            this.tabPage1.Text = "Parlor";
            // 
            // comboBoxCAR
            // 
            this.comboBoxCAR.Items.Add("ATA");
            this.comboBoxCAR.Items.Add("MNDHI");
            this.comboBoxCAR.Location = new System.Drawing.Point(164, 28);
            this.comboBoxCAR.Size = new System.Drawing.Size(75, 22);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label3.ForeColor = System.Drawing.Color.Yellow;
            this.label3.Location = new System.Drawing.Point(4, 79);
            this.label3.Size = new System.Drawing.Size(100, 16);
            this.label3.Text = "Validation Options";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label4.ForeColor = System.Drawing.Color.Yellow;
            this.label4.Location = new System.Drawing.Point(107, 79);
            this.label4.Size = new System.Drawing.Size(130, 16);
            this.label4.Text = "Weight Entry Options";
            // 
            // textBoxStartingStall
            // 
            this.textBoxStartingStall.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.textBoxStartingStall.Location = new System.Drawing.Point(96, 52);
            this.textBoxStartingStall.Size = new System.Drawing.Size(32, 19);
            this.textBoxStartingStall.Text = "1";
            this.textBoxStartingStall.GotFocus += new System.EventHandler(this.textBoxStartingStall_GotFocus);
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label5.ForeColor = System.Drawing.Color.White;
            this.label5.Location = new System.Drawing.Point(4, 55);
            this.label5.Size = new System.Drawing.Size(72, 18);
            this.label5.Text = "Starting Stall";
            // 
            // checkBox2DigitAutoAdvance
            // 
            this.checkBox2DigitAutoAdvance.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            this.checkBox2DigitAutoAdvance.ForeColor = System.Drawing.Color.White;
            this.checkBox2DigitAutoAdvance.Location = new System.Drawing.Point(107, 112);
            this.checkBox2DigitAutoAdvance.Size = new System.Drawing.Size(130, 16);
            this.checkBox2DigitAutoAdvance.Text = "2-digit Auto-Advance";
            this.checkBox2DigitAutoAdvance.CheckStateChanged += new System.EventHandler(this.checkBox2DigitAutoAdvance_CheckStateChanged);
            // 
            // checkBox2DigitWeightMinimum
            // 
            this.checkBox2DigitWeightMinimum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            this.checkBox2DigitWeightMinimum.ForeColor = System.Drawing.Color.White;
            this.checkBox2DigitWeightMinimum.Location = new System.Drawing.Point(107, 95);
            this.checkBox2DigitWeightMinimum.Size = new System.Drawing.Size(130, 16);
            this.checkBox2DigitWeightMinimum.Text = "2-digit Minimum";
            this.checkBox2DigitWeightMinimum.CheckStateChanged += new System.EventHandler(this.checkBox2DigitWeightMinimum_CheckStateChanged);
            // 
            // textBoxNumberSides
            // 
            this.textBoxNumberSides.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.textBoxNumberSides.Location = new System.Drawing.Point(96, 4);
            this.textBoxNumberSides.Size = new System.Drawing.Size(32, 19);
            this.textBoxNumberSides.Text = "2";
            // 
            // labelNumberSides
            // 
            this.labelNumberSides.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelNumberSides.ForeColor = System.Drawing.Color.White;
            this.labelNumberSides.Location = new System.Drawing.Point(3, 8);
            this.labelNumberSides.Size = new System.Drawing.Size(90, 18);
            this.labelNumberSides.Text = "Number of Sides";
            // 
            // textBoxMaxWt
            // 
            this.textBoxMaxWt.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.textBoxMaxWt.Location = new System.Drawing.Point(207, 4);
            this.textBoxMaxWt.Size = new System.Drawing.Size(32, 19);
            this.textBoxMaxWt.Text = "25";
            // 
            // labelMaxWt
            // 
            this.labelMaxWt.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelMaxWt.ForeColor = System.Drawing.Color.White;
            this.labelMaxWt.Location = new System.Drawing.Point(133, 8);
            this.labelMaxWt.Size = new System.Drawing.Size(90, 18);
            this.labelMaxWt.Text = "Maximum Wt.";
            // 
            // checkBoxValidateCows
            // 
            this.checkBoxValidateCows.Checked = true;
            this.checkBoxValidateCows.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxValidateCows.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            this.checkBoxValidateCows.ForeColor = System.Drawing.Color.White;
            this.checkBoxValidateCows.Location = new System.Drawing.Point(3, 95);
            this.checkBoxValidateCows.Size = new System.Drawing.Size(105, 16);
            this.checkBoxValidateCows.Text = "Validate Cows";
            this.checkBoxValidateCows.CheckStateChanged += new System.EventHandler(this.checkBoxValidateCows_CheckStateChanged);
            // 
            // textBoxNumberStalls
            // 
            this.textBoxNumberStalls.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.textBoxNumberStalls.Location = new System.Drawing.Point(96, 28);
            this.textBoxNumberStalls.Size = new System.Drawing.Size(32, 19);
            this.textBoxNumberStalls.Text = "4";
            // 
            // labelCARCodes
            // 
            this.labelCARCodes.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelCARCodes.ForeColor = System.Drawing.Color.White;
            this.labelCARCodes.Location = new System.Drawing.Point(133, 32);
            this.labelCARCodes.Size = new System.Drawing.Size(30, 18);
            this.labelCARCodes.Text = "CAR";
            // 
            // labelNumberStalls
            // 
            this.labelNumberStalls.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelNumberStalls.ForeColor = System.Drawing.Color.White;
            this.labelNumberStalls.Location = new System.Drawing.Point(3, 32);
            this.labelNumberStalls.Size = new System.Drawing.Size(90, 18);
            this.labelNumberStalls.Text = "Stalls / Side";
            // 
            // tabPageSampling
            // 
            this.tabPageSampling.BackColor = System.Drawing.Color.SteelBlue;
            this.tabPageSampling.Controls.Add(this.label6);
            this.tabPageSampling.Controls.Add(this.checkBoxDoNotSampleSickCows);
            this.tabPageSampling.Controls.Add(this.checkBoxAssignSamplesToAllStalls);
            this.tabPageSampling.Controls.Add(this.checkBoxSamplesOnly);
            this.tabPageSampling.Location = new System.Drawing.Point(0, 0);
            this.tabPageSampling.Size = new System.Drawing.Size(232, 135);
            this.tabPageSampling.Text = "Sampling";
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label6.ForeColor = System.Drawing.Color.Yellow;
            this.label6.Location = new System.Drawing.Point(4, 3);
            this.label6.Size = new System.Drawing.Size(233, 16);
            this.label6.Text = "Sampling Options";
            // 
            // checkBoxDoNotSampleSickCows
            // 
            this.checkBoxDoNotSampleSickCows.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            this.checkBoxDoNotSampleSickCows.ForeColor = System.Drawing.Color.White;
            this.checkBoxDoNotSampleSickCows.Location = new System.Drawing.Point(3, 53);
            this.checkBoxDoNotSampleSickCows.Size = new System.Drawing.Size(233, 16);
            this.checkBoxDoNotSampleSickCows.Text = "DO NOT assign sample # to Sick Cows";
            this.checkBoxDoNotSampleSickCows.CheckStateChanged += new System.EventHandler(this.checkBoxDoNotSampleSickCows_CheckStateChanged);
            // 
            // checkBoxAssignSamplesToAllStalls
            // 
            this.checkBoxAssignSamplesToAllStalls.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            this.checkBoxAssignSamplesToAllStalls.ForeColor = System.Drawing.Color.White;
            this.checkBoxAssignSamplesToAllStalls.Location = new System.Drawing.Point(3, 36);
            this.checkBoxAssignSamplesToAllStalls.Size = new System.Drawing.Size(233, 16);
            this.checkBoxAssignSamplesToAllStalls.Text = "Assign sample # to All Stalls";
            this.checkBoxAssignSamplesToAllStalls.CheckStateChanged += new System.EventHandler(this.checkBoxAssignSamplesToAllStalls_CheckStateChanged);
            // 
            // checkBoxSamplesOnly
            // 
            this.checkBoxSamplesOnly.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            this.checkBoxSamplesOnly.ForeColor = System.Drawing.Color.White;
            this.checkBoxSamplesOnly.Location = new System.Drawing.Point(3, 19);
            this.checkBoxSamplesOnly.Size = new System.Drawing.Size(233, 16);
            this.checkBoxSamplesOnly.Text = "Samples Only";
            this.checkBoxSamplesOnly.CheckStateChanged += new System.EventHandler(this.checkBoxSamplesOnly_CheckStateChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.Color.SteelBlue;
            this.tabPage2.Controls.Add(this.labelWirelessIp);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.textBoxCustom);
            this.tabPage2.Controls.Add(this.comboBoxServer);
            this.tabPage2.Controls.Add(this.comboBoxComPort);
            this.tabPage2.Location = new System.Drawing.Point(0, 0);
            this.tabPage2.Size = new System.Drawing.Size(232, 135);
            this.tabPage2.Text = "Communications";
            // 
            // labelWirelessIp
            // 
            this.labelWirelessIp.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelWirelessIp.ForeColor = System.Drawing.Color.White;
            this.labelWirelessIp.Location = new System.Drawing.Point(0, 36);
            this.labelWirelessIp.Size = new System.Drawing.Size(95, 16);
            this.labelWirelessIp.Text = "Wireless IP";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(0, 62);
            this.label1.Size = new System.Drawing.Size(95, 16);
            this.label1.Text = "Com Port";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(0, 7);
            this.label2.Size = new System.Drawing.Size(95, 16);
            this.label2.Text = "Server Name";
            // 
            // textBoxCustom
            // 
            this.textBoxCustom.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.textBoxCustom.Location = new System.Drawing.Point(97, 33);
            this.textBoxCustom.Size = new System.Drawing.Size(140, 19);
            // 
            // comboBoxServer
            // 
            this.comboBoxServer.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.comboBoxServer.Location = new System.Drawing.Point(97, 3);
            this.comboBoxServer.Size = new System.Drawing.Size(140, 20);
            // 
            // comboBoxComPort
            // 
            this.comboBoxComPort.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.comboBoxComPort.Items.Add("COM1");
            this.comboBoxComPort.Items.Add("COM2");
            this.comboBoxComPort.Items.Add("COM3");
            this.comboBoxComPort.Items.Add("COM4");
            this.comboBoxComPort.Items.Add("COM5");
            this.comboBoxComPort.Items.Add("COM6");
            this.comboBoxComPort.Items.Add("COM7");
            this.comboBoxComPort.Items.Add("COM8");
            this.comboBoxComPort.Items.Add("AUTO");
            this.comboBoxComPort.Items.Add("CFRFID");
            this.comboBoxComPort.Items.Add("PSION");
            this.comboBoxComPort.Location = new System.Drawing.Point(97, 62);
            this.comboBoxComPort.Size = new System.Drawing.Size(140, 20);
            // 
            // SetupForm
            // 
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular); // the device's Tahoma: Mono's default font does not fit the 20-pixel buttons
            this.ControlBox = false;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.buttonDone);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Text = "Setup";
            this.Load += new System.EventHandler(this.SetupForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.SetupForm_Closing);
        }
        #endregion

        
        private void SetupForm_Load(object sender, EventArgs e)
        {
            this.inputPanel1.Enabled = true;
            this.validateTextBox(textBoxNumberStalls);
            if (comboBoxCAR.SelectedIndex < 0)
                comboBoxCAR.SelectedIndex = 0;
        }

        private void SetupForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string item = comboBoxServer.SelectedItem.ToString();

            if (item == null)
            {
                this.comboBoxServer.SelectedIndex = 0;
                this.serverAddress = CowCardAxim.NativeMethods.getUSBServerAddress();
            }
            else if (item.Equals(defaultServers[0]))
            {
                this.serverAddress = CowCardAxim.NativeMethods.getUSBServerAddress();
            }
            else if (item.Equals(defaultServers[1]))
            {
                this.serverAddress = this.textBoxCustom.Text;
            }

            this.inputPanel1.Enabled = false;
        }

        private void buttonDone_Click(object sender, EventArgs e)
        {
            if (updatedStallNumbering)
            {
                if (!updateStartingStall())
                    return;
                else
                    updatedStallNumbering = false;
            }
            if (validateTextSettings())
            {
                grid.setCAR(comboBoxCAR.SelectedItem.ToString());
                this.Close();
                persistSetupValues();
            }
            else
                Sound.Sounds.PlayIfPresent("NoNotThisCow");
        }

        private void textBoxStartingStall_GotFocus(object sender, EventArgs e)
        {
            updatedStallNumbering = true;
        }

        private bool updateStartingStall()
        {
            string start = textBoxStartingStall.Text;
            try
            {
                int begin = (int)float.Parse(start);
                this.textBoxStartingStall.Text = start;
                model.setStartingStall(begin);
                model.persistIfRequired();
                return true;
            }
            catch (Exception e2)
            {
                Sound.Sounds.PlayIfPresent("NoNotThisCow");
                return false;
            }
        }

        private void checkBox2DigitAutoAdvance_CheckStateChanged(object sender, EventArgs e)
        {
            updateSetupChoicesStates();
        }
        private void checkBox2DigitWeightMinimum_CheckStateChanged(object sender, EventArgs e)
        {
            updateSetupChoicesStates();
        }
        private void checkBoxSamplesOnly_CheckStateChanged(object sender, EventArgs e)
        {
            updateSetupChoicesStates();
        }
        private void checkBoxValidateCows_CheckStateChanged(object sender, EventArgs e)
        {
            updateSetupChoicesStates();
        }

        private void updateSetupChoicesStates()
        {
            grid.set2DigitAutoAdvance(this.checkBox2DigitAutoAdvance.Enabled && this.checkBox2DigitAutoAdvance.Checked);
            grid.set2DigitWeightMinimum(this.checkBox2DigitWeightMinimum.Enabled && this.checkBox2DigitWeightMinimum.Checked);
            grid.setValidatingCows(this.checkBoxValidateCows.Checked);
            grid.setCAR(comboBoxCAR.SelectedItem.ToString());
            model.setSamplesOnly(checkBoxSamplesOnly.Checked);
            if (!loading)
                persistSetupValues();
        }

        private FileInfo getSettingsFile()
        {
            String fileName = "setup.ini";
            string exePath = CowCardAxim.NativeMethods.programFolder();

            FileInfo settingsFile = new FileInfo(exePath + System.IO.Path.DirectorySeparatorChar + fileName);
            // check for an SD Card, and if so, install the settings file there
            try
            {
                if (BRINENOR.StorageCard.getSDCardDir() != null)
                {
                    int localEnd = exePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                    String destination = BRINENOR.StorageCard.getSDCardDir();
                    destination = CowCardAxim.NativeMethods.hostPath((destination.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? destination : System.IO.Path.DirectorySeparatorChar + destination) + (destination.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? string.Empty : System.IO.Path.DirectorySeparatorChar.ToString()) + exePath.Substring(localEnd + 1));
                    if (!Directory.Exists(destination))
                        Directory.CreateDirectory(destination);
                    FileInfo sdSettingsFile = new FileInfo(destination + System.IO.Path.DirectorySeparatorChar + fileName);
                    if (settingsFile.Exists)
                    {
                        if (!sdSettingsFile.Exists)
                        {
                            settingsFile.CopyTo(sdSettingsFile.FullName);
                            sdSettingsFile.Refresh();
                        }
                        settingsFile.Delete();
                    }
                    return sdSettingsFile;
                }


            }
            catch (Exception e2)
            {
                // no op
            }
            return settingsFile;
        }

 
        public void persistSetupValues()
        {
            firstRun = false;
            string newValues = this.comboBoxServer.SelectedIndex.ToString()
                + '~' + textBoxNumberStalls.Text
                + '~' + this.checkBoxValidateCows.Checked.ToString()
                + '~' + "1"
                + '~' + "true"
                + '~' + this.textBoxMaxWt.Text
                + '~' + this.textBoxNumberSides.Text
                + '~' + "false"
                + '~' + this.checkBoxSamplesOnly.Checked.ToString()
                + '~' + this.textBoxCustom.Text
                + '~' + serverAddress
                + '~' + this.comboBoxComPort.SelectedIndex.ToString()
                + '~' + "false"
                + '~' + this.checkBox2DigitWeightMinimum.Checked.ToString()
                + '~' + this.checkBox2DigitAutoAdvance.Checked.ToString()
                + '~' + this.checkBoxAssignSamplesToAllStalls.Checked.ToString()
                + '~' + this.checkBoxDoNotSampleSickCows.Checked.ToString()
                + '~' + comboBoxCAR.SelectedItem.ToString();
            if (!newValues.Equals(persistedSetupValues))
            {
                StreamWriter writer = new StreamWriter(getSettingsFile().FullName);
                writer.Write(newValues);
                writer.Close();
                persistedSetupValues = newValues;
            }
        }

        private void parsePersistedValues()
        {
            if (null == fields || fields.Length == 0)
            {
                return;
            }
            loading = true;
            try
            {
                comboBoxServer.SelectedIndex = int.Parse(fields[0]);
                this.textBoxNumberStalls.Text = fields[1];
                this.checkBoxValidateCows.Checked = fields[2].Equals("True");
                this.textBoxMaxWt.Text = fields[5];
                this.textBoxNumberSides.Text = fields[6];
                this.checkBoxSamplesOnly.Checked = fields[8].Equals("True");
                this.textBoxCustom.Text = fields[9];
                this.serverAddress = fields[10];
                if (CowCardAxim.NativeMethods.isUSBServer(serverAddress))
                    this.serverAddress = CowCardAxim.NativeMethods.getUSBServerAddress();

                try
                {
                    this.comboBoxComPort.SelectedIndex = int.Parse(fields[11]);
                }
                catch (Exception e1)
                {
                }

                try
                {
                    checkBox2DigitWeightMinimum.Checked = fields[13].Equals("True");
                }
                catch (Exception e1)
                {
                }
                try
                {
                    checkBox2DigitAutoAdvance.Checked = fields[14].Equals("True");
                }
                catch (Exception e1)
                {
                }
                try
                {
                    checkBoxAssignSamplesToAllStalls.Checked = fields[15].Equals("True");
                }
                catch (Exception e1)
                {
                }
                try
                {
                    checkBoxDoNotSampleSickCows.Checked = fields[16].Equals("True");
                }
                catch (Exception e1)
                {
                }
                try
                {
                    comboBoxCAR.SelectedItem = fields[17];
                }
                catch (Exception e1)
                {
                }


            }
            catch (Exception f)
            {
                MessageBox.Show("Could not parse your settings file!\nUsing default values.\n\nPlease check your settings in Setup before entering data or refreshing.", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            loading = false;
        }

        private bool validateTextSettings()
        {
            bool sidesValid = validateTextBox(textBoxNumberSides);
            bool stallValid = validateTextBox(textBoxNumberStalls);
            bool firstStallValid = validateTextBox(textBoxStartingStall);
            bool maxWtValid = validateTextBox(textBoxMaxWt);

            return sidesValid && stallValid && firstStallValid && maxWtValid;            
        }

        private static string notNumberMessage = Translator.XL2("Not a valid number!");

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (tabControl1.SelectedIndex != 0)
                    if (validateTextSettings())
                        persistSetupValues();
                    else
                    {
                        Sound.Sounds.PlayIfPresent("NoNotThisCow");
                        tabControl1.SelectedIndex = 0;
                        tabControl1.Refresh();
                    }
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "Exception");
            }
        }

        private bool validateTextBox(TextBox box)
        {
            if (box.Equals(this.textBoxMaxWt))
            {
                try
                {
                    int max = Int32.Parse(this.textBoxMaxWt.Text);
                    grid.setMaxWeight(max);
                }
                catch (Exception e)
                {
                    MessageBox.Show(notNumberMessage, "Maximum Wt");
                    return false;
                }
            }
            if (box.Equals(this.textBoxNumberSides))
            {
                try
                {
                    int stalls = Int32.Parse(this.textBoxNumberStalls.Text);
                    int cstalls = model.getNumberStalls();
                    int sides = Int32.Parse(this.textBoxNumberSides.Text);
                    int csides = model.getNumberSides();
                    if (stalls != cstalls || sides != csides)
                    {
                        model.setDimensions(sides, stalls);
                        grid.DataSource = null;
                        grid.DataSource = model;
                        grid.Invalidate();
                        model.persistIfRequired();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Number of Sides");
                    return false;
                }
            }
            if (box.Equals(this.textBoxNumberStalls))
            {
                try
                {
                    int stalls = Int32.Parse(this.textBoxNumberStalls.Text);
                    int cstalls = model.getNumberStalls();
                    int sides = Int32.Parse(this.textBoxNumberSides.Text);
                    int csides = model.getNumberSides();
                    if (stalls != cstalls || sides != csides)
                    {
                        model.setDimensions(sides, stalls);
                        grid.DataSource = null;
                        grid.DataSource = model;
                        grid.Invalidate();
                        model.persistIfRequired();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(notNumberMessage, "Number of Stalls");
                    return false;
                }
            }
            if (box.Equals(this.textBoxStartingStall))
            {
                try
                {
                    int start = Int32.Parse(this.textBoxStartingStall.Text);
                    model.setStartingStall(start);
                    model.persistIfRequired();
                }
                catch (Exception e)
                {
                    MessageBox.Show(notNumberMessage, "Starting Stall");
                    return false;
                }
            }
            return true;
        }


        public string getNumberOfSides()
        {
            return this.textBoxNumberSides.Text;
        }


        public string getNumberOfStalls()
        {
            return this.textBoxNumberStalls.Text;
        }

        public void setStartingStall(string start)
        {
            this.textBoxStartingStall.Text = start;
        }

        private void checkBoxAssignSamplesToAllStalls_CheckStateChanged(object sender, EventArgs e)
        {
            if (!checkBoxAssignSamplesToAllStalls.Enabled)
                return;
            checkBoxDoNotSampleSickCows.Enabled = !checkBoxAssignSamplesToAllStalls.Checked;
            if (!checkBoxDoNotSampleSickCows.Enabled)
                checkBoxDoNotSampleSickCows.Checked = false;
        }

        private void checkBoxDoNotSampleSickCows_CheckStateChanged(object sender, EventArgs e)
        {
            if (!checkBoxDoNotSampleSickCows.Enabled)
                return;
            checkBoxAssignSamplesToAllStalls.Enabled = !checkBoxDoNotSampleSickCows.Checked;
            if (!checkBoxAssignSamplesToAllStalls.Enabled)
                checkBoxAssignSamplesToAllStalls.Checked = false;
        }

        public bool assignSamplesToStalls()
        {
            return this.checkBoxAssignSamplesToAllStalls.Enabled && this.checkBoxAssignSamplesToAllStalls.Checked;
        }

        public bool skipSamplingSickCows()
        {
            return this.checkBoxDoNotSampleSickCows.Enabled && this.checkBoxDoNotSampleSickCows.Checked;
        }


    }
}
