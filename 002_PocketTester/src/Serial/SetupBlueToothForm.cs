/*
 * Runs a Bluetooth picker dialog on top of the BlueTools library. The constructor hooks the first
 * network's discovery events, Load starts an asynchronous device search, and each discovered
 * device is added to the left list. Picking a device locks that list, cancels the device search
 * and starts an RFCOMM service search whose results fill the right list. Picking a service closes
 * the form and stores the service address and device name, which the caller reads through
 * getAddress and getDeviceName together with getCancelledFlag. Retry closes without touching those
 * values, so whatever setAddress and setLastDevice stored beforehand is returned; Cancel closes
 * with the cancelled flag set.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using System.IO;
using System.Text;
using Franson.BlueTools;
using PocketTester;

namespace Serial
{
	/// <summary>
	/// Dialog for discovering a Bluetooth device and selecting one of its services.
	/// </summary>
	public class SetupBlueToothForm : System.Windows.Forms.Form
	{
		private Franson.BlueTools.Manager manager = null;
		private Franson.BlueTools.Network m_network = null;
		private Franson.BlueTools.RemoteService currentService = null;
		private Franson.BlueTools.RemoteDevice currentDevice = null;
		private System.IO.Stream currentStream = null;
		/// <summary>
		/// Receive buffer of 25 bytes that readCallback reuses for each chained read.
		/// </summary>
		private byte[] m_buffer = new Byte[25];
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.ListBox deviceList;
		private System.Windows.Forms.Label deviceLabel;
        private System.Windows.Forms.ListBox serviceList;
		private System.Windows.Forms.Button retryConnectButton;
		private System.Windows.Forms.Label serviceLabel;
		private System.Windows.Forms.Label lStatus;
        /// <summary>
        /// Holds the chosen service's address, or the value given to setAddress if no service is
        /// picked before the form closes.
        /// </summary>
        public string address;
        public string deviceName;
		private System.Windows.Forms.Button discoverAgainButton;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonCancel;

		public bool getCancelledFlag()
		{
			return cancelled;
		}
		/// <summary>
		/// Set only by the Cancel button; Retry and picking a service leave it false.
		/// </summary>
		private bool cancelled = false;

		public SetupBlueToothForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            
            // add any constructor code after InitializeComponent call
			try 
			{
				discovered = true;
				manager = Franson.BlueTools.Manager.GetManager();	
				
				// Only the Microsoft and WidComm stacks get a name prefix; any other stack leaves
				// the label empty before the stack version is appended.
				switch(Franson.BlueTools.Manager.StackID)
				{
					case Franson.BlueTools.StackID.MSBT:
						lStatus.Text = "Microsoft ";
						break;
					case Franson.BlueTools.StackID.WIDCOM:
						lStatus.Text = "WidComm ";
						break;
				}
				
				this.Closing += new System.ComponentModel.CancelEventHandler(SetupBlueToothForm_Closing);
				manager.Parent = this;
				// Only the first network is used. If any call here throws, the message is shown
				// and m_network may stay null, which Load, Retry and Dispose check for.
				m_network = manager.Networks[0];
				m_network.DeviceDiscovered += new BlueToolsEventHandler(network_DeviceDiscovered);
				m_network.DeviceDiscoveryStarted += new BlueToolsEventHandler(network_DeviceDiscoveryStarted);
				m_network.DeviceDiscoveryCompleted += new BlueToolsEventHandler(network_DeviceDiscoveryCompleted);
				m_network.DeviceLost += new BlueToolsEventHandler(m_network_DeviceLost);
				lStatus.Text += m_network.StackVersion;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

		}
		//****************************************************************
		protected override void Dispose( bool disposing )
		{
			// A freshly created delegate can be removed because delegates compare by target and
			// method, so this detaches the handlers added in the constructor.
			if (m_network != null)
			{
				m_network.DeviceDiscovered -= new BlueToolsEventHandler(network_DeviceDiscovered);
				m_network.DeviceDiscoveryStarted -= new BlueToolsEventHandler(network_DeviceDiscoveryStarted);
				m_network.DeviceDiscoveryCompleted -= new BlueToolsEventHandler(network_DeviceDiscoveryCompleted);
				m_network.DeviceLost -= new BlueToolsEventHandler(m_network_DeviceLost);
			}
		    base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		    this.mainMenu = new System.Windows.Forms.MainMenu();
		    this.deviceList = new System.Windows.Forms.ListBox();
		    this.deviceLabel = new System.Windows.Forms.Label();
		    this.serviceList = new System.Windows.Forms.ListBox();
		    this.retryConnectButton = new System.Windows.Forms.Button();
		    this.serviceLabel = new System.Windows.Forms.Label();
		    this.lStatus = new System.Windows.Forms.Label();
		    this.discoverAgainButton = new System.Windows.Forms.Button();
		    this.label1 = new System.Windows.Forms.Label();
		    this.label2 = new System.Windows.Forms.Label();
		    this.buttonCancel = new System.Windows.Forms.Button();
		    // 
		    // deviceList
		    // 
		    this.deviceList.Location = new System.Drawing.Point(6, 46);
		    this.deviceList.Size = new System.Drawing.Size(100, 142);
		    this.deviceList.SelectedIndexChanged += new System.EventHandler(this.deviceList_SelectedIndexChanged);
		    // 
		    // deviceLabel
		    // 
		    this.deviceLabel.Location = new System.Drawing.Point(6, 30);
		    this.deviceLabel.Size = new System.Drawing.Size(104, 16);
		    this.deviceLabel.Text = "Device";
		    // 
		    // serviceList
		    // 
		    this.serviceList.Location = new System.Drawing.Point(110, 46);
		    this.serviceList.Size = new System.Drawing.Size(125, 142);
		    this.serviceList.SelectedIndexChanged += new System.EventHandler(this.serviceList_SelectedIndexChanged);
		    // 
		    // retryConnectButton
		    // 
		    this.retryConnectButton.Location = new System.Drawing.Point(6, 236);
		    this.retryConnectButton.Size = new System.Drawing.Size(229, 21);
		    this.retryConnectButton.Text = "Retry ";
		    this.retryConnectButton.Click += new System.EventHandler(this.closeConnection_Click);
		    // 
		    // serviceLabel
		    // 
		    this.serviceLabel.Location = new System.Drawing.Point(110, 30);
		    this.serviceLabel.Size = new System.Drawing.Size(48, 16);
		    this.serviceLabel.Text = "Service";
		    // 
		    // lStatus
		    // 
		    this.lStatus.Location = new System.Drawing.Point(6, 218);
		    this.lStatus.Size = new System.Drawing.Size(229, 15);
		    // 
		    // discoverAgainButton
		    // 
		    this.discoverAgainButton.Enabled = false;
		    this.discoverAgainButton.Location = new System.Drawing.Point(6, 194);
		    this.discoverAgainButton.Size = new System.Drawing.Size(229, 21);
		    this.discoverAgainButton.Text = "Discover Again";
		    this.discoverAgainButton.Click += new System.EventHandler(this.discoverDevices_Click);
		    // 
		    // label1
		    // 
		    this.label1.Location = new System.Drawing.Point(110, 0);
		    this.label1.Size = new System.Drawing.Size(125, 25);
		    // 
		    // label2
		    // 
		    this.label2.Location = new System.Drawing.Point(4, 3);
		    this.label2.Size = new System.Drawing.Size(101, 22);
		    this.label2.Text = "Last Scanner";
		    // 
		    // buttonCancel
		    // 
		    this.buttonCancel.Location = new System.Drawing.Point(7, 265);
		    this.buttonCancel.Size = new System.Drawing.Size(227, 21);
		    this.buttonCancel.Text = "Cancel";
		    this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
		    // 
		    // SetupBlueToothForm
		    // 
		    this.ClientSize = new System.Drawing.Size(240, 294);
		    this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
		    this.ControlBox = false;
		    this.Controls.Add(this.buttonCancel);
		    this.Controls.Add(this.label2);
		    this.Controls.Add(this.label1);
		    this.Controls.Add(this.discoverAgainButton);
		    this.Controls.Add(this.lStatus);
		    this.Controls.Add(this.serviceLabel);
		    this.Controls.Add(this.retryConnectButton);
		    this.Controls.Add(this.serviceList);
		    this.Controls.Add(this.deviceLabel);
		    this.Controls.Add(this.deviceList);
		    this.MinimizeBox = false;
		    this.Text = "Discover";
		    this.Load += new System.EventHandler(this.SetupBlueToothForm_Load);

		}
		#endregion
		//****************************************************************
		//****************************************************************
		public void setLastDevice(string deviceName)
		{
			this.deviceName = deviceName;
			label1.Text = deviceName;
			// Only the prefix goes through Translator; the device name is appended unchanged.
			retryConnectButton.Text = Translator.XL2("Retry ") + deviceName;

		}
		//****************************************************************
		public void setAddress(string address)
		{
			this.address = address;
		}
		//****************************************************************
		private void discoverDevices_Click(object sender, System.EventArgs e)
		{
			// Reachable only after a search has completed, since the button starts disabled and
			// network_DeviceDiscoveryCompleted enables it.
			m_network.DiscoverDevicesAsync();
		}
		//****************************************************************
		private void network_DeviceDiscoveryStarted(object sender, BlueToolsEventArgs eventArgs)
		{
			// Both lists are emptied, so a new search drops earlier devices and any services shown
			// for them.
			serviceList.Items.Clear();
			deviceList.Items.Clear();
			lStatus.Text = "Discovering devices...";
		}
		//****************************************************************
		//****************************************************************
		private void network_DeviceDiscovered(object sender, BlueToolsEventArgs eventArgs)
		{
			// The RemoteDevice itself is stored as the list item, so the list shows its string
			// form and deviceList_SelectedIndexChanged can cast the selection straight back.
			Franson.BlueTools.RemoteDevice discoveredDevice = (Franson.BlueTools.RemoteDevice)((Franson.BlueTools.DiscoveryEventArgs)eventArgs).Discovery;
			deviceList.Items.Add(discoveredDevice); 	
		}

		//****************************************************************
		private void network_DeviceDiscoveryCompleted(object sender, BlueToolsEventArgs eventArgs)
		{
			lStatus.Text = "Click on a Device!";
			discoverAgainButton.Enabled = true;
		}
		//****************************************************************
		//****************************************************************
		private void deviceList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SelectedItem is null when the selection is cleared, for example by Items.Clear when
			// a new search starts; the check below then skips the service search.
			currentDevice = (Franson.BlueTools.RemoteDevice)deviceList.SelectedItem;
			
			if(currentDevice != null)
			{
				try
				{
					// The device list stays disabled while this device's services are searched.
					// device_ServiceDiscoveryCompleted unlocks it again unless it auto-selects the
					// only service; a search that cannot start unlocks it at once.
					deviceList.Enabled = false;
					serviceList.Items.Clear();
					// These handlers are added on every selection, and the completion handler
					// removes the first two. The Error handler stays attached to the device, once.
					currentDevice.ServiceDiscovered += new BlueToolsEventHandler(device_ServiceDiscovered);
					currentDevice.ServiceDiscoveryCompleted += new BlueToolsEventHandler(device_ServiceDiscoveryCompleted);
					currentDevice.Error -= new BlueToolsEventHandler(device_Error);
					currentDevice.Error +=new BlueToolsEventHandler(device_Error);
					// Stops the device search if it is still running before this device is asked
					// for its services.
					m_network.CancelDeviceDiscovery();
					currentDevice.DiscoverServicesAsync(Franson.BlueTools.ServiceType.RFCOMM);
					
					serviceList.Items.Clear();
					RemoteService serv;
					// Services the device already knows are listed at once; ones found by the
					// asynchronous search are appended through device_ServiceDiscovered.
					Franson.BlueTools.Service[] services = currentDevice.Services;
					foreach(Franson.BlueTools.Service s in services)
					{
						serv = (Franson.BlueTools.RemoteService)s;
						serviceList.Items.Add(serv);
					}
					lStatus.Text = "Searching for Services...";
				}
				catch(Exception ex)
				{
					deviceList.Enabled = true;
                    MessageBox.Show(ex.Message);
				}
			}
		}
		//****************************************************************
		//****************************************************************
		private void device_ServiceDiscovered(object sender, BlueToolsEventArgs eventArgs)
		{
			Franson.BlueTools.Service discoveredService = (Franson.BlueTools.Service)((Franson.BlueTools.DiscoveryEventArgs)eventArgs).Discovery;
			serviceList.Items.Add(discoveredService);
		}

		//****************************************************************
		private void device_ServiceDiscoveryCompleted(object sender, BlueToolsEventArgs eventArgs)
		{
			RemoteDevice remoteDevice = (RemoteDevice)sender;
			// Unregister the event so we don't attempt to discover services for another device.
			remoteDevice.ServiceDiscovered -= new BlueToolsEventHandler(device_ServiceDiscovered);
			remoteDevice.ServiceDiscoveryCompleted -= new BlueToolsEventHandler(device_ServiceDiscoveryCompleted);


			// Setting SelectedIndex raises serviceList_SelectedIndexChanged, which closes the form
			// with that single service, so the device list is left disabled. With zero or several
			// services the list is unlocked, so the user can pick a service or choose another
			// device.
			if(serviceList.Items.Count == 1) //Pocket Pc Stack
				serviceList.SelectedIndex = 0;
			else //Widcom Stack
				deviceList.Enabled = true;
			lStatus.Text = "Click on a Service";
			
		}
		//****************************************************************
		//****************************************************************
		private void serviceList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// A service chosen earlier is released before the new selection replaces it.
			if(currentService != null)
			{
				currentStream.Close();
				currentService = null;
				currentStream = null;
			}
			currentService = (Franson.BlueTools.RemoteService)serviceList.SelectedItem;

			try 
			{
				// Close is called first, but address and deviceName are still set later in this
				// same handler, before control returns. If anything here throws, the message is
				// shown and currentService is cleared, so no service counts as chosen.
				Close();
				address = currentService.Address.ToString();
				deviceName = currentDevice.Name;
			}
			catch(Exception ex)
			{
                MessageBox.Show(ex.Message);
				currentService = null;
			}			
		}

		/// <summary>
		/// Callback for a chained asynchronous read. AsyncState carries the stream, EndRead gives
		/// the byte count, and a new BeginRead into m_buffer with this same callback keeps the loop
		/// going. Once the stream is closed, ObjectDisposedException ends the loop, re-enables the
		/// service list and puts its message in the status label.
		/// </summary>
		private void readCallback(IAsyncResult result)
		{   
            byte[] buffer = null;
            BlueToolsAsyncResult	BTResult = (BlueToolsAsyncResult)result;
            Franson.BlueTools.ServiceStream	serviceStream = (Franson.BlueTools.ServiceStream)BTResult.AsyncState;

            buffer	= BTResult.Buffer;
			try
			{
                int bytesRead = serviceStream.EndRead(result);
				ASCIIEncoding ASCII = new ASCIIEncoding();
				// Decodes the bytesRead bytes from the buffer that the finished read used.
				string textBuffer = ASCII.GetString(buffer, 0, bytesRead);
                serviceStream.BeginRead(m_buffer, 0, m_buffer.Length, new AsyncCallback(readCallback), serviceStream);
			}
			catch(ObjectDisposedException ex)
			{
				serviceList.Enabled = true;
				lStatus.Text = ex.Message;
			}
		}
		private void closeConnection_Click(object sender, System.EventArgs e)
		{
			// Retry leaves address, deviceName and the cancelled flag untouched, so the caller
			// gets back the values stored through setAddress and setLastDevice.
			if(currentService != null)
			{
				currentStream.Close();
				currentService = null;
				currentStream = null;
			}
			if (m_network != null)
				m_network.CancelDeviceDiscovery();
			serviceList.Enabled = true;
			lStatus.Text = "OK";
            Close();
			
		}
		//****************************************************************
		private void device_Error(object sender, BlueToolsEventArgs eventArgs)
		{
			Franson.BlueTools.ErrorEventArgs ea = (Franson.BlueTools.ErrorEventArgs)eventArgs;

			// Only reports the error code and message; nothing here unlocks the device list or
			// changes the selection.
			MessageBox.Show(ea.ErrorCode + ": " + ea.Message);
		}

		//****************************************************************
		//****************************************************************
		private void SetupBlueToothForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
		//****************************************************************
		private void SetupBlueToothForm_Load(object sender, System.EventArgs e)
		{
			try
			{
				// The search starts only when the constructor obtained a network; a failure to
				// start is shown as an exclamation message box.
				if (m_network != null)
					m_network.DiscoverDevicesAsync();
			}
			catch(BlueToolsException ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
			}
		}
		//****************************************************************
		private void m_network_DeviceLost(object sender, BlueToolsEventArgs eventArgs)
		{
			try
			{
				// Exceptions from the casts or the removal are swallowed, so a lost-device event
				// never interrupts the dialog.
				RemoteDevice lostDevice = (RemoteDevice)((Franson.BlueTools.DiscoveryEventArgs)eventArgs).Discovery;
				deviceList.Items.Remove(lostDevice);
			}
			catch(Exception)
			{
			}
		}
		//****************************************************************
		public string getAddress()
		{
			return address;
		}
		//****************************************************************
		public string getDeviceName()
		{
			return deviceName;
		}
		//****************************************************************
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// The flag is set before Close, so getCancelledFlag lets the caller tell a cancel
			// apart from Retry or a picked service.
			cancelled = true;
			Close();
		}
        static private bool discovered = false;

	}
}
