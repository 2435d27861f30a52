/*
 * Runs a series of network and license checks against a server and shows each check's description
 * and result in a two-column grid. setServerAddress builds the ordered test list, shows it with
 * empty results, and starts a background thread that runs run. run resolves the server to an IP,
 * then runs each test in list order. After each test it marshals a grid refresh onto the UI thread
 * through Invoke. When every test has been tried, it enables the Exit button.
 */
namespace PocketTester
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Windows.Forms;
	using CowCardAxim;

	public class TestNetworkForm : System.Windows.Forms.Form
	{
        private DataGrid	dataGrid1;
		private DataGridTableStyle dataGridTableStyle1;
		private DataGridTextBoxColumn dataGridTextBoxColumn1;
		private DataGridTextBoxColumn dataGridTextBoxColumn2;
		private Button	buttonExit;
        /// <summary>
        /// NetworkTest entries bound to the grid; the table style maps "ArrayList" to the
        /// Description and Result columns.
        /// </summary>
        private ArrayList testArray;
        /// <summary>
        /// Static, so its values are shared across all instances of this form.
        /// </summary>
        internal static Hashtable adapters = null;
        internal static string serverAddress;
        internal static bool hasUSB = false;
        internal static bool hasIP = false;
        internal static bool hasWireless = false;


		public TestNetworkForm()
		{
			InitializeComponent();
			dataGrid1.RowHeadersVisible = false;

            buttonExit.Text = Translator.XL2("Exit");
            dataGridTextBoxColumn1.HeaderText = Translator.XL2("Description");
            dataGridTextBoxColumn2.HeaderText = Translator.XL2("Result");

		}

		

		public void setServerAddress(string serverAddress)
		{
			// Kept in a static field that run later overwrites with the resolved IP address.
			TestNetworkForm.serverAddress = serverAddress;

            testArray = new ArrayList();

            testArray.Add(new NetworkTest(Translator.XL2("Has IP"), new HasIPTest()));

            // A USB server gets only the common tests after "Has IP". A network address also adds
            // the router and server checks.
            if (CowCardAxim.NativeMethods.isUSBServer(serverAddress)) 
            {
                this.Text = "USB";
            }
            else
            {
                this.Text = serverAddress;
                testArray.Add(new NetworkTest(Translator.XL2("Has Router IP"), new HasRouterIp()));
                testArray.Add(new NetworkTest(Translator.XL2("Pings Router"), new SeesRouter()));
                testArray.Add(new NetworkTest(Translator.XL2("Pings Server"), new SeesServer()));
            }

            testArray.Add(new NetworkTest(Translator.XL2("Pings DC305"), new SeesDC305()));
            testArray.Add(new NetworkTest(Translator.XL2("Get Cows"), new GetCows()));
            testArray.Add(new NetworkTest(Translator.XL2("Unexpired License"), new LicenseNotExpiredTest()));
            testArray.Add(new NetworkTest(Translator.XL2("Newest License"), new NewestLicenseTest()));
            testArray.Add(new NetworkTest(Translator.XL2("SD ID Licensed"), new LicenseMatchesSDTest()));
            // The PPC ID check is added only when the license is not already SD-licensed.
            if (!License.getLicense().sdLicensed)
                testArray.Add(new NetworkTest(Translator.XL2("PPC ID Licensed"), new LicenseMatchesAximTest()));            


				// Shows the full list with blank results before any test runs.
				updateTestDisplay(null, null);

				System.Threading.ThreadStart threadRun = new System.Threading.ThreadStart(run);
				System.Threading.Thread t = new System.Threading.Thread(threadRun);
				t.Priority = System.Threading.ThreadPriority.BelowNormal;
				CreateHandle(); // run() invokes on this form before ShowDialog would create it
				t.Start();


		}

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonExit = new System.Windows.Forms.Button();
			this.dataGrid1 = new System.Windows.Forms.DataGrid();
			this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
			// 
			// buttonExit
			// 
			this.buttonExit.Enabled = false;
			this.buttonExit.Location = new System.Drawing.Point(1, 267);
			this.buttonExit.Size = new System.Drawing.Size(58, 24);
			this.buttonExit.Text = "Exit";
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			// 
			// dataGrid1
			// 
			this.dataGrid1.Location = new System.Drawing.Point(2, 0);
			this.dataGrid1.Size = new System.Drawing.Size(236, 260);
			this.dataGrid1.TableStyles.Add(this.dataGridTableStyle1);
			// 
			// dataGridTableStyle1
			// 
			this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn1);
			this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn2);
			this.dataGridTableStyle1.MappingName = "ArrayList";
			// 
			// dataGridTextBoxColumn1
			// 
			this.dataGridTextBoxColumn1.HeaderText = "Description";
			this.dataGridTextBoxColumn1.MappingName = "Description";
			this.dataGridTextBoxColumn1.Width = 116;
			// 
			// dataGridTextBoxColumn2
			// 
			this.dataGridTextBoxColumn2.HeaderText = "Result";
			this.dataGridTextBoxColumn2.MappingName = "Result";
			this.dataGridTextBoxColumn2.Width = 116;
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.dataGrid1);
            this.Controls.Add(this.buttonExit);
			this.Text = "TestNetworkForm";
        }
		#endregion

		private void buttonExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void run()
		{
			Invoke(new EventHandler(updateTestDisplay));
            
			// Find the ip address of the server
            string ip = serverAddress;
            // The literal "USB" is swapped for the address reported by the native USB layer.
            if (ip.Equals("USB"))
            {
                ip = CowCardAxim.NativeMethods.getUSBServerAddress();
            }
            else
            {
			try
			{
				// A parsable address is kept as given. Otherwise DNS supplies the first address,
				// and if that lookup fails the name is kept unchanged.
				System.Net.IPAddress.Parse(serverAddress);
			}
			catch (FormatException)
			{
				try
				{
					ip = System.Net.Dns.GetHostByName(serverAddress).AddressList[0].ToString();
				}
				catch (Exception)
				{
				}
			}
            }
			// Code that reads serverAddress from here on sees the resolved IP rather than the host
			// name.
			serverAddress = ip;

			for (int i = 0; i < testArray.Count; i++)
			{
				NetworkTest test = (NetworkTest) testArray[i];
				try
				{
                    // A test that throws keeps its previous result and skips its refresh; the loop
                    // moves on to the next test.
                    test.result = test.testRoutine.testIt().ToString();
					Invoke(new EventHandler(updateTestDisplay));
				}
				catch (Exception)
				{
				}
			}
			// The form has no control box and Exit starts disabled, so it cannot be closed until
			// this point.
			Invoke(new EventHandler(enableExitButton));
				
		}

		private void enableExitButton(object sender, EventArgs e)
		{
			buttonExit.Enabled = true;
		}

		private void updateTestDisplay(object sender, EventArgs e)
		{
				// Clearing the source first forces the grid to rebind and reread each entry's
				// changed Result.
				dataGrid1.DataSource = null;
				dataGrid1.DataSource = testArray;
				this.Invalidate();

				dataGrid1.Refresh();

		}


	}
}
