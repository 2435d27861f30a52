/*
 * Runs a series of network and licensing checks on a background thread and shows each check's
 * description and result in a grid. setServerAddress picks the checks for the given server, which
 * is reached either over USB or over the network, and then starts the worker. The worker, run,
 * resolves the server name to an address and then calls each check in list order. The checks share
 * state through static fields: HasIPTest sets the hasIP, hasUSB and hasWireless flags, HasRouterIp
 * fills adapters for SeesRouter to ping, and serverAddress feeds the URL helpers used by the
 * XML-RPC checks. The grid is refreshed through Invoke after each check that returns, and Exit is
 * enabled only after the last check.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using BRINENOR;
using System.Net;
using System.Threading;
using PocketTester;

namespace CowCardAxim {
	/// <summary>
	/// Summary description for TestNetworkForm.
	/// </summary>
	public class TestNetworkForm : System.Windows.Forms.Form {
		private System.Windows.Forms.DataGrid dataGrid1;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
		private System.Windows.Forms.Button buttonExit;
		/// <summary>
		/// The NetworkTest rows, kept in run order. The grid binds to this list directly.
		/// </summary>
		private System.Collections.ArrayList testArray;

		/// <summary>
		/// Set by HasIPTest: whether any local address was found, and whether each address was
		/// classed as a USB client or otherwise as wireless.
		/// </summary>
		internal static bool hasUSB;
		internal static bool hasIP;
		internal static bool hasWireless;
		/// <summary>
		/// Maps each adapter IP address to its gateway IP address. It is filled by HasRouterIp and
		/// read by SeesRouter, so it is null or stale unless HasRouterIp ran first.
		/// </summary>
		internal static Hashtable adapters;
		/// <summary>
		/// Starts as the address given to setServerAddress, either host or host:port. run replaces
		/// it with the resolved address.
		/// </summary>
		internal static string serverAddress;

		public TestNetworkForm() {
			InitializeComponent();
			dataGrid1.RowHeadersVisible = false;
			// Long timeouts are on only when the LongTimeouts setting equals the boolean true.
			Nwc.XmlRpc.XmlRpcRequest.LongTimeouts = MainForm.setupProperties["LongTimeouts"].Equals(true);
			buttonExit.Text = Translation.Translator.XL2("Exit");
			dataGridTextBoxColumn1.HeaderText = Translation.Translator.XL2("Description"); 
			dataGridTextBoxColumn2.HeaderText = Translation.Translator.XL2("Result");
		}

		public void setServerAddress(string serverAddress) {
			TestNetworkForm.serverAddress = serverAddress;
			// Rows are added in the order they will run, and the grid shows them in the same
			// order.
			testArray = new ArrayList();
			testArray.Add(new NetworkTest(Translation.Translator.XL2("Has IP"),
				new HasIPTest()));
			// Over USB the router and server ping checks are left out, so adapters is never filled
			// and SeesRouter never runs.
			if (NativeMethods.isUSBServer(serverAddress)) {
				this.Text = "USB";
			} else {
				this.Text = serverAddress;
				testArray.Add(new NetworkTest(Translation.Translator.XL2("Has Router IP"), 
											  new HasRouterIp()));
				testArray.Add(new NetworkTest(Translation.Translator.XL2("Pings Router"),
					new SeesRouter()));
				testArray.Add(new NetworkTest(Translation.Translator.XL2("Pings Server"),
					new SeesServer()));
			}
			testArray.Add(new NetworkTest(Translation.Translator.XL2("Pings DC305"), 
										  new SeesDC305()));
			testArray.Add(new NetworkTest(Translation.Translator.XL2("Parses Overhead"), 
										  new ParsesOverhead()));
			testArray.Add(new NetworkTest(Translation.Translator.XL2("Unexpired License"), 
										  new LicenseNotExpiredTest()));
			// The newest-license check is skipped for travellers.
			if (!Services.isTraveller()) {
			  testArray.Add(new NetworkTest(Translation.Translator.XL2("Newest License"), 
										  new NewestLicenseTest()));
			}
			testArray.Add(new NetworkTest(Translation.Translator.XL2("SD ID Licensed"), 
										  new LicenseMatchesSDTest()));
			// The device ID check is added only when the SD card ID is not licensed.
			if (!License.getLicense().sdLicensed) {
				testArray.Add(new NetworkTest(Translation.Translator.XL2("PPC ID Licensed"), 
											  new LicenseMatchesAximTest()));
			}
			// Shows every row with its initial "?" result before any check runs.
			updateTestDisplay(null,null);
			IntPtr handle = Handle;		// the worker's first Invoke needs the window
			ThreadStart tStart = new ThreadStart(run);
			Thread t = new Thread(tStart);
			t.Priority = ThreadPriority.BelowNormal;
			// The list is complete before this start, and run walks testArray while the UI thread
			// only reads it.
			t.Start();
		}

		public static string getServerUrl(string path) {
			return getServerUrl(serverAddress, path);
		}

		/// <summary>
		/// The URL of path on the server at address, "host" or "host:port".
		/// </summary>
		public static string getServerUrl(string address, string path) {
			string server = address;
			int port = NativeMethods.serverPort();
			string[] parts = address.Split(':');
			if (parts.Length > 1) {
				try {
					port = Int32.Parse(parts[1]);
					server = parts[0];
				}
				catch (Exception e) {
				}
			}
			return "http://" + server + ":" + port + path;
		}
 

		public static string getXmlrpcUrl() {
			// The XML-RPC endpoint used by SeesDC305 and ParsesOverhead.
			return getServerUrl("/RPC2");
		}
		

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.buttonExit = new System.Windows.Forms.Button();
			this.dataGrid1 = new System.Windows.Forms.DataGrid();
			this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.SuspendLayout();
			// 
			// buttonExit
			// 
			this.buttonExit.Enabled = false;
			this.buttonExit.Location = new System.Drawing.Point(1, 267);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(58, 24);
			this.buttonExit.TabIndex = 1;
			this.buttonExit.Text = "Exit";
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			// 
			// dataGrid1
			// 
			this.dataGrid1.BackgroundColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(128)), ((System.Byte)(128)));
			this.dataGrid1.Location = new System.Drawing.Point(2, 0);
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.Size = new System.Drawing.Size(236, 260);
			this.dataGrid1.TabIndex = 0;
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
			this.dataGridTextBoxColumn1.Format = "";
			this.dataGridTextBoxColumn1.FormatInfo = null;
			this.dataGridTextBoxColumn1.HeaderText = "Description";
			this.dataGridTextBoxColumn1.MappingName = "Description";
			this.dataGridTextBoxColumn1.Width = 116;
			// 
			// dataGridTextBoxColumn2
			// 
			this.dataGridTextBoxColumn2.Format = "";
			this.dataGridTextBoxColumn2.FormatInfo = null;
			this.dataGridTextBoxColumn2.HeaderText = "Result";
			this.dataGridTextBoxColumn2.MappingName = "Result";
			this.dataGridTextBoxColumn2.Width = 116;
			// 
			// TestNetworkForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.dataGrid1);
			this.Controls.Add(this.buttonExit);
			this.Name = "TestNetworkForm";
			this.Text = "TestNetworkForm";
			this.ResumeLayout(false);

		}
		#endregion

		private void buttonExit_Click(object sender, System.EventArgs e) {
			Close();
		}

		/// <summary>
		/// Worker thread body. It resolves the server, runs each check, and sends every UI change
		/// back to the form through Invoke.
		/// </summary>
		private void run() {
			Invoke(new EventHandler(updateTestDisplay));
			string targetAddress = serverAddress;
			// For USB, the address comes from NativeMethods rather than from name resolution.
			if (targetAddress.Equals("USB")) {
				targetAddress = NativeMethods.getUSBServerAddress();
			} else {
				try {
					try {
						IPAddress.Parse(serverAddress);
					}  // IP?
					catch (FormatException e) {
						// A name that is not an address literal is looked up, and its first
						// address is used. If the lookup throws, the name is kept unchanged.
						targetAddress = Dns.GetHostByName(serverAddress).AddressList[0].ToString();
					}
				} catch (Exception e) { 
				}
			}			
			// From here on, SeesServer and getServerUrl see the resolved address.
			serverAddress = targetAddress;
			PocketTester.TestNetworkForm.serverAddress = targetAddress;	// read by NewestLicenseTest
			for (int i = 0;i < testArray.Count; i++) {
				NetworkTest nt = (NetworkTest) testArray[i];
				// A check that throws keeps its "?" result and triggers no refresh.
				try {
					nt.result = nt.testRoutine.testIt().ToString();
					Invoke(new EventHandler(updateTestDisplay));
				} catch (Exception e) {
				}
			}
			// Exit stays disabled until every check has finished.
			Invoke(new EventHandler(enableExitButton));
		}

		private void enableExitButton(object sender,EventArgs e) {
			buttonExit.Enabled = true;
		}

		private void updateTestDisplay(object sender,EventArgs e) {
			// Clearing the data source before setting the same list again makes the grid rebind,
			// so it rereads each Result.
			dataGrid1.DataSource = null;
			dataGrid1.DataSource = testArray;
			Invalidate();
			dataGrid1.Refresh();
			
		}
	}

	/// <summary>
	/// One grid row. The Description and Result properties are what the grid's column mapping names
	/// refer to, and result stays "?" until its check returns.
	/// </summary>
	public class NetworkTest {
		public NetworkTest(string description, TestRoutine testRoutine) {
			this.description = description;
			this.testRoutine = testRoutine;
		}
		public string Description { get { return description; } }

		public string Result { get { return result; } }

		public string description;
		public string result = "?";

		public TestRoutine testRoutine; // only internal use

	}

	public class HasIPTest : TestRoutine {
		public string testIt() {
			try {
				// Resolves this device's own host name. It reports the last address listed, or
				// False when none is listed or the lookup throws.
				string strHostName = Dns.GetHostName();
				IPHostEntry ipEntry = Dns.Resolve (strHostName);
				IPAddress [] addr = ipEntry.AddressList;
				string address = null;
				if (addr.Length > 0) {
				  TestNetworkForm.hasIP = true;
				}
				for(int i = 0; i < addr.Length; i++) {
					address = addr[i].ToString();
					// Each address is classed on its own, so both hasUSB and hasWireless can end
					// up true.
					if (NativeMethods.isUSBClient(address)) {
						TestNetworkForm.hasUSB = true;
					} else {
						TestNetworkForm.hasWireless = true;
					}
				}
				if (address == null) {
					return Translation.Translator.XL2("False");
				} else {
					return address;
				}
			} catch (Exception e) {
			}
			return Translation.Translator.XL2("False");
		}
	}

	public class HasRouterIp : TestRoutine {
		public string testIt() {
			IntPtr ptrInfo = IntPtr.Zero;
			try {
				TestNetworkForm.adapters = new Hashtable();
				Int32 sizeInfo = 0;
				// The first call, with no buffer, reports the size needed. The second call fills
				// the allocated buffer, and the result 0 means success.
				int ret = NativeMethods.GetAdaptersInfo(
					IntPtr.Zero,
					ref sizeInfo);
				ptrInfo = NativeMethods.LocalAlloc(NativeMethods.GPTR, sizeInfo);
				ret = NativeMethods.GetAdaptersInfo(
					ptrInfo,
					ref sizeInfo);
				if (ret == 0) {
					// Loop through the list
					for (
						IP_ADAPTER_INFO ai = new IP_ADAPTER_INFO(ptrInfo, 0); 
						ai != null;
						ai = ai.Next) {
						var addressList = ai.IpAddressList;
						// Keyed by adapter address, so a duplicate address throws and the whole
						// check reports False.
						TestNetworkForm.adapters.Add(ai.CurrentIpAddress.IpAddress.String,
													 ai.GatewayList.IpAddress.String);
					}
				}
				if (TestNetworkForm.adapters.Count > 0) {
					return Translation.Translator.XL2 ("True");
				} else {
					return Translation.Translator.XL2 ("False");
				}
			} catch (Exception e) {
			} finally {
				// The native buffer is freed whether the walk succeeds or throws.
				NativeMethods.LocalFree(ptrInfo);
			}
			return Translation.Translator.XL2("False");
		}
	}

	public class SeesRouter : TestRoutine {
		public SeesRouter() { }
		public string testIt() {
			try {
				IDictionaryEnumerator gateways = TestNetworkForm.adapters.GetEnumerator();
				// Returns True for the first gateway that answers a ping. A null adapters table
				// throws and ends as False.
				while (gateways.MoveNext()) {
					string address = gateways.Value.ToString();
					if (NativeMethods.ping(address)) {
						return Translation.Translator.XL2("True");
					}
				}
			} catch (Exception e) {
			}
			return Translation.Translator.XL2("False");
		}
	}

	public class SeesServer : TestRoutine {
		public SeesServer() { }
		public string testIt() {
			try {
				// Only the host part is pinged, because a ":port" suffix is dropped.
				if (NativeMethods.ping(TestNetworkForm.serverAddress.Split(':')[0])) {
					return Translation.Translator.XL2("True");
				}
			} catch (Exception e) {
			}
			return Translation.Translator.XL2("False");
		}
	}

	public class SeesDC305 : TestRoutine {
		public SeesDC305() { }
		public string testIt() {
			bool result = false;
			string extraInfo = "";
			try {
				Nwc.XmlRpc.XmlRpcRequest req = new Nwc.XmlRpc.XmlRpcRequest();
				req.MethodName = "dc305.isThere";
				ArrayList parameters = new ArrayList();
				Nwc.XmlRpc.XmlRpcResponse response =
					req.SendSilent(TestNetworkForm.getXmlrpcUrl(),parameters);
				// A reply that is not a boolean fails the cast and ends as False.
				result = (bool) response.Value;
			}
			catch (Nwc.XmlRpc.XmlRpcException nwcEx) {
				if (nwcEx.FaultCode == -32100) { // fast preflight
					extraInfo = " - Not DC305!";
				}
			}
			catch (Exception) {
				// timeout is most likely
			}
			if (result) {
				return Translation.Translator.XL2("True");
			} else {
				// The suffix is added only for the specific fault code caught above.
				return Translation.Translator.XL2("False") + extraInfo;

			}
		}
	}

	public class ParsesOverhead : TestRoutine {
		public ParsesOverhead() { }
		public string testIt() {
			bool result = false;
			try {
				Nwc.XmlRpc.XmlRpcRequest req = new Nwc.XmlRpc.XmlRpcRequest();
				req.MethodName = "dc305.getTables";
				ArrayList parameters = new ArrayList();
				string uid = "";
				// The parameters are sent in a fixed order: "!", the list of card IDs, the pen
				// mask, and an optional cookie.
				parameters.Add("!");
				ArrayList sdCardsArr = new ArrayList();
				// The card ID list always starts with an empty entry, followed by the first and
				// second card IDs when they are present.
				sdCardsArr.Add(uid);
				String sd = StorageCard.getFirstCardID();
				if (sd != "") {
					sdCardsArr.Add(sd);
				}
				sd = StorageCard.getSecondCardID();
				if (sd != "") {
					sdCardsArr.Add(sd);
				}
				parameters.Add(sdCardsArr);
				int penMask = (int) MainForm.setupProperties["PenMask"];
				if (!((bool) MainForm.setupProperties["RefreshControls"])) {
					// A pen mask of 0 is sent when RefreshControls is off.
					penMask = 0;
				}
				parameters.Add(penMask); 
				String cookie;
				try {
					// The cookie is optional. If the license lookup throws, the call goes out
					// without it.
					cookie = License.getLicense().getPccId(StorageCard.getFirstCardID());
					parameters.Add(cookie);
				}
				catch (Exception e) {
				}
				Nwc.XmlRpc.XmlRpcResponse response =
					req.SendSilent(TestNetworkForm.getXmlrpcUrl(),parameters);
				// A boolean reply instead of the tables means the server reported that it is busy.
				if (response.Value is bool) {
					return Translation.Translator.XL2("False") + " - DC305 " + Translation.Translator.XL2("Busy");
				} else {
					Hashtable tables = (Hashtable) response.Value;
					// The check passes only if the tables build an Overhead without throwing. The
					// object itself is not kept.
					Overhead localOverhead = new Overhead(tables);
					result = true;
				}
			}
			catch (Exception) {
			}
			if (result) {
				return Translation.Translator.XL2("True");
			} else {
				return Translation.Translator.XL2("False");
			}
		}
	}
}
