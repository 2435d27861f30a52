// Stand-in for the handheld's serial driver (CreateFile/ReadFile on "COMn:"): a byte stream on a
// serial device of this machine, used by the RFID ports and the BlueTools/Agrident stand-ins.
// A real serial line is opened with System.IO.Ports.SerialPort; a pseudo-terminal (a socat pty
// pair standing in for a reader) cannot be, because Mono's SerialPort sets DTR with an ioctl a
// pty refuses, so it is opened with libc open/poll/read. Read throws TimeoutException when
// nothing arrives within readTimeout milliseconds, and returns 0 when the other side has gone.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Stubs
{
	public class DeviceStream : Stream
	{
		private System.IO.Ports.SerialPort port;
		private int fd = -1;
		private bool closed = false;
		private int readTimeout;
		private object sync = new object();

		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd { public int fd; public short events; public short revents; }

		[DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
		[DllImport("libc", SetLastError = true)] private static extern int close(int fd);
		[DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);
		[DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] private static extern int ioctl(int fd, uint request, out int arg);

		private const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;
		private const short POLLIN = 1;
		private const int EINTR = 4;
		private const uint TIOCMGET = 0x5415;

		public DeviceStream(string devicePath, int baudRate, int readTimeout)
		{
			if (devicePath == null || devicePath.Length == 0) throw new IOException("No device");
			this.readTimeout = readTimeout;
			port = new System.IO.Ports.SerialPort(devicePath, baudRate);
			port.ReadTimeout = readTimeout;
			try
			{
				port.Open();
				return;
			}
			catch (IOException e)
			{
				port = null;
				if (Path.DirectorySeparatorChar == '\\') throw;
				fd = open(devicePath, O_RDWR | O_NOCTTY | O_NONBLOCK);
				if (fd < 0) throw;
				// only a pseudo-terminal (no modem lines) is read this way
				int lines;
				if (ioctl(fd, TIOCMGET, out lines) == 0)
				{
					close(fd);
					fd = -1;
					throw e;
				}
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (port != null) return port.BaseStream.Read(buffer, offset, count);
			lock (sync)
			{
				if (closed) throw new ObjectDisposedException("DeviceStream");
				PollFd[] fds = new PollFd[] { new PollFd { fd = fd, events = POLLIN } };
				int ready;
				do ready = poll(fds, 1, readTimeout);
				while (ready < 0 && Marshal.GetLastWin32Error() == EINTR);	// a signal (each GC sends one) is no error
				if (ready == 0) throw new TimeoutException();
				if (ready < 0) throw new IOException("poll failed");
				byte[] tmp = new byte[count];
				long n = read(fd, tmp, new IntPtr(count)).ToInt64();
				if (n < 0)
				{
					if (Marshal.GetLastWin32Error() == 11) throw new TimeoutException(); // EAGAIN
					return 0; // EIO: the other end of the pty is closed
				}
				Array.Copy(tmp, 0, buffer, offset, (int) n);
				return (int) n;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (port != null) { port.BaseStream.Write(buffer, offset, count); return; }
			byte[] tmp = new byte[count];
			Array.Copy(buffer, offset, tmp, 0, count);
			if (write(fd, tmp, new IntPtr(count)).ToInt64() < 0) throw new IOException("write failed");
		}

		public override void Close()
		{
			if (port != null) port.Close();
			closed = true;
			lock (sync)
			{
				if (fd >= 0) close(fd);
				fd = -1;
			}
			base.Close();
		}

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
