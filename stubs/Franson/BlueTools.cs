// Stand-in for Franson BlueTools (a commercial Bluetooth stack for Windows CE, not available
// here). Only the members SetupBlueToothForm, PocketTester's Form1 and Serial.RfidAutoPort use.
// Discovered devices come from env BLUETOOTH_DEVICES ("Scanner A=00:11:22:33:44:55,Other=..."):
// each device has one RFCOMM service whose address is the device's. A service's stream is the
// serial device named by env BLUETOOTH_STREAM (e.g. one end of a socat pty pair).
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace Franson.BlueTools
{
	public enum StackID { MSBT, WIDCOM }

	public enum ServiceType { RFCOMM }

	public class License
	{
		public string LicenseKey;
	}

	public class BlueToolsException : Exception
	{
		public BlueToolsException(string message) : base(message) { }
	}

	public class BlueToolsEventArgs : EventArgs { }

	public class DiscoveryEventArgs : BlueToolsEventArgs
	{
		public object Discovery;
		public DiscoveryEventArgs(object discovery) { Discovery = discovery; }
	}

	public class ErrorEventArgs : BlueToolsEventArgs
	{
		public int ErrorCode;
		public string Message;
	}

	public delegate void BlueToolsEventHandler(object sender, BlueToolsEventArgs eventArgs);

	public class Manager : IDisposable
	{
		private static Manager instance;
		public static StackID StackID = StackID.MSBT;
		/// <summary>Events are raised on this control's thread.</summary>
		public Control Parent;
		public Network[] Networks;

		private Manager()
		{
			Networks = new Network[] { new Network(this) };
		}

		public static Manager GetManager()
		{
			// a new one once the window it served is gone, so no events reach a closed window
			if (instance == null || (instance.Parent != null && instance.Parent.IsDisposed)) instance = new Manager();
			return instance;
		}

		/// <summary>Runs an asynchronous operation later on the Parent's thread (at once without one).</summary>
		internal void later(MethodInvoker work)
		{
			if (Parent != null && Parent.IsHandleCreated)
				Parent.BeginInvoke(work);
			else
				work();
		}

		public void Dispose()
		{
			instance = null;
		}
	}

	public class Network
	{
		private Manager manager;
		public event BlueToolsEventHandler DeviceDiscovered;
		public event BlueToolsEventHandler DeviceDiscoveryStarted;
		public event BlueToolsEventHandler DeviceDiscoveryCompleted;
		public event BlueToolsEventHandler DeviceLost;

		internal Network(Manager manager) { this.manager = manager; }

		public string StackVersion { get { return "stand-in"; } }

		public RemoteDevice[] DiscoverDevices()
		{
			ArrayList devices = new ArrayList();
			string setting = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES");
			if (setting != null)
				foreach (string entry in setting.Split(','))
				{
					int eq = entry.IndexOf('=');
					if (eq > 0) devices.Add(new RemoteDevice(manager, entry.Substring(0, eq).Trim(), entry.Substring(eq + 1).Trim()));
				}
			return (RemoteDevice[]) devices.ToArray(typeof(RemoteDevice));
		}

		public void DiscoverDevicesAsync()
		{
			manager.later(delegate {
				if (DeviceDiscoveryStarted != null) DeviceDiscoveryStarted(this, new BlueToolsEventArgs());
				foreach (RemoteDevice device in DiscoverDevices())
					if (DeviceDiscovered != null) DeviceDiscovered(this, new DiscoveryEventArgs(device));
				if (DeviceDiscoveryCompleted != null) DeviceDiscoveryCompleted(this, new BlueToolsEventArgs());
			});
		}

		public void CancelDeviceDiscovery() { }
	}

	public class Service
	{
		public string Name = "Serial Port";
		public override string ToString() { return Name; }
	}

	public class RemoteService : Service
	{
		public string Address;

		internal RemoteService(string address) { Address = address; }

		/// <summary>Connects to the service: opens the device named by BLUETOOTH_STREAM.</summary>
		public Stream Stream
		{
			get { return new ServiceStream(Environment.GetEnvironmentVariable("BLUETOOTH_STREAM")); }
		}
	}

	public class RemoteDevice
	{
		private Manager manager;
		private ArrayList services = new ArrayList();
		public string Name;
		public string Address;
		public event BlueToolsEventHandler ServiceDiscovered;
		public event BlueToolsEventHandler ServiceDiscoveryCompleted;
		public event BlueToolsEventHandler Error;

		internal RemoteDevice(Manager manager, string name, string address)
		{
			this.manager = manager;
			Name = name;
			Address = address;
		}

		/// <summary>The services found so far.</summary>
		public Service[] Services
		{
			get { return (Service[]) services.ToArray(typeof(Service)); }
		}

		public Service[] DiscoverServices(ServiceType type)
		{
			services = new ArrayList();
			services.Add(new RemoteService(Address));
			return Services;
		}

		public void DiscoverServicesAsync(ServiceType type)
		{
			manager.later(delegate {
				RemoteService service = new RemoteService(Address);
				services.Add(service);
				if (ServiceDiscovered != null) ServiceDiscovered(this, new DiscoveryEventArgs(service));
				if (ServiceDiscoveryCompleted != null) ServiceDiscoveryCompleted(this, new BlueToolsEventArgs());
			});
		}

		public override string ToString() { return Name; }
	}

	public class BlueToolsAsyncResult : IAsyncResult
	{
		public byte[] Buffer;
		public object AsyncState { get { return null; } }
		public System.Threading.WaitHandle AsyncWaitHandle { get { return null; } }
		public bool CompletedSynchronously { get { return true; } }
		public bool IsCompleted { get { return true; } }
	}

	/// <summary>
	/// The service's byte stream: a serial device of this machine. Read throws TimeoutException
	/// when nothing arrives within half a second.
	/// </summary>
	public class ServiceStream : Stream
	{
		private Stubs.DeviceStream port;

		public ServiceStream(string devicePath)
		{
			try
			{
				port = new Stubs.DeviceStream(devicePath, 9600, 500);
			}
			catch (Exception e)
			{
				throw new BlueToolsException(e.Message);
			}
		}

		public override int Read(byte[] buffer, int offset, int count) { return port.Read(buffer, offset, count); }
		public override void Write(byte[] buffer, int offset, int count) { port.Write(buffer, offset, count); }
		public override void Close() { port.Close(); base.Close(); }
		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override void Flush() { }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
