using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace CowCardAxim
{
	/// <summary>
	/// The device services the program uses (coredll/iphlpapi on the handheld), written for
	/// this host: device paths, device id, the USB (ActiveSync) server address, ping, adapters.
	/// </summary>
	public class NativeMethods
	{
		public const int GPTR = 0x40;

		/// <summary>
		/// The folder of the running program, without a trailing separator.
		/// </summary>
		public static string programFolder()
		{
			return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Maps a device path onto this machine: \My Documents\.. to env MY_DOCUMENTS_DIR (default
		/// "My Documents" beside the program), \Storage Card\.. and \(card name)\.. to the card
		/// folder, \Program Files\(x)\.. to the program folder; any other "\"-joined path is
		/// "/"-joined. A relative path that starts with the card's name is on the card, as on
		/// the device, where every path is from the root.
		/// </summary>
		public static string hostPath(string devicePath)
		{
			if (devicePath == null) return null;
			string p = devicePath.Replace('\\', '/');
			bool rooted = p.StartsWith("/");
			string rest = p.TrimStart('/');
			int slash = rest.IndexOf('/');
			string first = slash < 0 ? rest : rest.Substring(0, slash);
			string tail = slash < 0 ? "" : rest.Substring(slash + 1);
			string card = BRINENOR.StorageCard.getSDCardDir();
			string root = null;
			if (first == "My Documents" && (rooted || devicePath.IndexOf('\\') >= 0))
			{
				root = Environment.GetEnvironmentVariable("MY_DOCUMENTS_DIR");
				if (root == null || root.Length == 0) root = Path.Combine(programFolder(), "My Documents");
				Directory.CreateDirectory(root);
			}
			else if ((first == "Storage Card" || first == card) && (rooted || devicePath.IndexOf('\\') >= 0)
				&& !Directory.Exists("/" + first))
				root = BRINENOR.StorageCard.folder();
			else if (first == "Program Files" && devicePath.StartsWith("\\"))
			{
				int next = tail.IndexOf('/');
				root = programFolder();
				tail = next < 0 ? "" : tail.Substring(next + 1);
			}
			if (root == null) return p;
			return tail.Length == 0 ? root : Path.Combine(root, tail);
		}

		public static string GetDeviceID()
		{
			string id = Environment.GetEnvironmentVariable("DEVICE_ID");
			if (id != null && id.Length > 0) return id;
			try
			{
				id = File.ReadAllText("/etc/machine-id").Trim();
				if (id.Length > 0) return id;
			}
			catch (Exception) { }
			return Environment.MachineName;
		}

		public static void SystemIdleTimerReset()
		{
			// the host has no device idle timer
		}

		public class ProcessInfo
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int dwProcessId;
			public int dwThreadId;
		}

		/// <summary>
		/// Starts the program (found on the PATH, e.g. the browser Iexplore.exe) with the command
		/// line; false when it can not be started.
		/// </summary>
		public static bool CreateProcess(string exe, string cmdLine, ProcessInfo pi)
		{
			try
			{
				System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(exe, cmdLine);
				start.UseShellExecute = false;
				pi.dwProcessId = System.Diagnostics.Process.Start(start).Id;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static string getUSBServerAddress()
		{
			string address = Environment.GetEnvironmentVariable("USB_SERVER_ADDRESS");
			return (address == null || address.Length == 0) ? "127.0.0.1" : address;
		}

		/// <summary>
		/// The herd server's port: env HERD_SERVER_PORT, else 8080 (the fallback port is one more).
		/// </summary>
		public static int serverPort()
		{
			string port = Environment.GetEnvironmentVariable("HERD_SERVER_PORT");
			return (port == null || port.Length == 0) ? 8080 : int.Parse(port);
		}

		/// <summary>
		/// The licence server: env LICENSE_SERVER_URL, else the herd server's RPC2 on 127.0.0.1.
		/// </summary>
		public static string licenseServerUrl()
		{
			string url = Environment.GetEnvironmentVariable("LICENSE_SERVER_URL");
			return (url == null || url.Length == 0) ? "http://127.0.0.1:" + serverPort() + "/RPC2" : url;
		}

		public static bool isUSBServer(string address)
		{
			return "USB".Equals(address) || getUSBServerAddress().Equals(address);
		}

		/// <summary>
		/// The link to the PC: on this host the loopback address.
		/// </summary>
		public static bool isUSBClient(string address)
		{
			IPAddress ip;
			return IPAddress.TryParse(address, out ip) && IPAddress.IsLoopback(ip);
		}

		public static bool ping(string address)
		{
			try
			{
				return new Ping().Send(address, 1000).Status == IPStatus.Success;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static IntPtr LocalAlloc(int flags, int size)
		{
			IntPtr p = Marshal.AllocHGlobal(Math.Max(size, 1));
			if ((flags & GPTR) != 0)
				for (int i = 0; i < size; i++) Marshal.WriteByte(p, i, 0);
			return p;
		}

		public static IntPtr LocalFree(IntPtr p)
		{
			if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
			return IntPtr.Zero;
		}

		/// <summary>
		/// Fills buf with this machine's IPv4 adapters as IP_ADAPTER_INFO records (see there).
		/// Returns 0, or 111 (ERROR_BUFFER_OVERFLOW) with the size needed in size.
		/// </summary>
		public static int GetAdaptersInfo(IntPtr buf, ref int size)
		{
			ArrayList records = new ArrayList();
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (ni.OperationalStatus != OperationalStatus.Up) continue;
				IPInterfaceProperties props = ni.GetIPProperties();
				string gateway = "0.0.0.0";
				foreach (GatewayIPAddressInformation g in props.GatewayAddresses)
					if (g.Address.AddressFamily == AddressFamily.InterNetwork) { gateway = g.Address.ToString(); break; }
				foreach (UnicastIPAddressInformation u in props.UnicastAddresses)
					if (u.Address.AddressFamily == AddressFamily.InterNetwork)
						records.Add(new string[] { u.Address.ToString(), gateway });
			}
			int needed = Math.Max(records.Count, 1) * IP_ADAPTER_INFO.RecordSize;
			if (buf == IntPtr.Zero || size < needed)
			{
				size = needed;
				return 111;
			}
			if (records.Count == 0) return 232; // ERROR_NO_DATA
			for (int i = 0; i < records.Count; i++)
			{
				int offset = i * IP_ADAPTER_INFO.RecordSize;
				string[] r = (string[]) records[i];
				Marshal.WriteInt32(buf, offset, i < records.Count - 1 ? offset + IP_ADAPTER_INFO.RecordSize : -1);
				IP_ADAPTER_INFO.writeString(buf, offset + 4, r[0]);
				IP_ADAPTER_INFO.writeString(buf, offset + 4 + 16, r[1]);
			}
			return 0;
		}
	}

	public class IP_ADDRESS_STRING
	{
		public string String;
	}

	public class IP_ADDR_STRING
	{
		public IP_ADDRESS_STRING IpAddress = new IP_ADDRESS_STRING();

		public IP_ADDR_STRING(string address)
		{
			IpAddress.String = address;
		}
	}

	/// <summary>
	/// One adapter of the buffer NativeMethods.GetAdaptersInfo fills. A record is: int offset of
	/// the next record (-1 at the end), the IPv4 address and the gateway as 16-byte ASCII strings.
	/// </summary>
	public class IP_ADAPTER_INFO
	{
		internal const int RecordSize = 4 + 16 + 16;

		private IntPtr buf;
		private int next;
		public IP_ADDR_STRING IpAddressList;
		public IP_ADDR_STRING CurrentIpAddress;
		public IP_ADDR_STRING GatewayList;

		public IP_ADAPTER_INFO(IntPtr buf, int offset)
		{
			this.buf = buf;
			next = Marshal.ReadInt32(buf, offset);
			IpAddressList = new IP_ADDR_STRING(readString(buf, offset + 4));
			CurrentIpAddress = IpAddressList;
			GatewayList = new IP_ADDR_STRING(readString(buf, offset + 4 + 16));
		}

		public IP_ADAPTER_INFO Next
		{
			get { return next < 0 ? null : new IP_ADAPTER_INFO(buf, next); }
		}

		internal static void writeString(IntPtr buf, int offset, string s)
		{
			byte[] b = Encoding.ASCII.GetBytes(s);
			for (int i = 0; i < 16; i++) Marshal.WriteByte(buf, offset + i, i < b.Length ? b[i] : (byte) 0);
		}

		private static string readString(IntPtr buf, int offset)
		{
			byte[] b = new byte[16];
			Marshal.Copy(new IntPtr(buf.ToInt64() + offset), b, 0, 16);
			int n = Array.IndexOf(b, (byte) 0);
			return Encoding.ASCII.GetString(b, 0, n < 0 ? 16 : n);
		}
	}
}
