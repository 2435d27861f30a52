using System;
using System.IO;

namespace Serial
{
	/// <summary>
	/// A reader on a serial port named "COMn:" (9600 8N1), sending one tag per line. Off the device
	/// the name is mapped to a device path by env COM_PORT_MAP ("COM1:=/dev/pts/5;COM10:=/dev/ttyUSB0"),
	/// else to /dev/ttyS(n-1).
	/// </summary>
	public class RFIDCommPort : RFIDPort
	{
		protected string portName;
		private Stream port = null;

		public RFIDCommPort(string portName) : this(portName, 1)
		{
		}

		public RFIDCommPort(string portName, int eidBufferDepth) : base(eidBufferDepth)
		{
			this.portName = portName;
		}

		public static string devicePath(string portName)
		{
			string name = portName.Trim().TrimEnd(':');
			string map = Environment.GetEnvironmentVariable("COM_PORT_MAP");
			if (map != null)
			{
				foreach (string entry in map.Split(';'))
				{
					int eq = entry.IndexOf('=');
					if (eq > 0 && entry.Substring(0, eq).Trim().TrimEnd(':').Equals(name, StringComparison.OrdinalIgnoreCase))
						return entry.Substring(eq + 1).Trim();
				}
			}
			if (Path.DirectorySeparatorChar == '\\') return name;
			return "/dev/ttyS" + (int.Parse(name.Substring(3)) - 1);
		}

		/// <summary>
		/// Throws when the port cannot be opened.
		/// </summary>
		public override bool Open()
		{
			port = new Stubs.DeviceStream(devicePath(portName), 9600, 500);
			startReading(port);
			callComOpened();
			return true;
		}

		public override bool Close()
		{
			if (port == null) return false;
			stopReading();
			try
			{
				port.Close();
			}
			finally
			{
				port = null;
				callComClosed();
			}
			return true;
		}
	}
}
