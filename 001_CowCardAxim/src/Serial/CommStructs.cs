using System;
using System.Runtime.InteropServices;

namespace Serial
{
	/// <summary>
	/// Win32 DCB (28 bytes). A class, so CommAPI passes it by reference to Get/SetCommState.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class DCB
	{
		public uint DCBlength = 28;
		public uint BaudRate;
		public uint Flags;
		public ushort wReserved;
		public ushort XonLim;
		public ushort XoffLim;
		public byte ByteSize;
		public byte Parity;
		public byte StopBits;
		public byte XonChar;
		public byte XoffChar;
		public byte ErrorChar;
		public byte EofChar;
		public byte EvtChar;
		public ushort wReserved1;
	}

	/// <summary>
	/// Win32 COMMTIMEOUTS, in milliseconds.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class CommTimeouts
	{
		public uint ReadIntervalTimeout;
		public uint ReadTotalTimeoutMultiplier;
		public uint ReadTotalTimeoutConstant;
		public uint WriteTotalTimeoutMultiplier;
		public uint WriteTotalTimeoutConstant;
	}

	/// <summary>
	/// Win32 COMSTAT.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class CommStat
	{
		public uint Flags;
		public uint cbInQue;
		public uint cbOutQue;
	}
}
