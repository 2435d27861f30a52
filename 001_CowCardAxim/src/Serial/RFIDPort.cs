using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Serial
{
	/// <summary>
	/// An RFID reader. It raises ComOpened when it is up, ComClosed when it goes down, and
	/// DataReceived for each new tag; getEid() gives the last tag. A tag among the last
	/// eidBufferDepth tags read is not reported again.
	/// </summary>
	public abstract class RFIDPort
	{
		public delegate void CommEvent();
		public delegate void CommOpenedEvent();
		public delegate void CommClosedEvent();

		public event CommEvent DataReceived;
		public event CommOpenedEvent ComOpened;
		public event CommClosedEvent ComClosed;

		private string[] recentEIDs;
		private int nextRecent = 0;
		private string lastTag = null;
		private volatile bool reading = false;

		protected RFIDPort() : this(1)
		{
		}

		protected RFIDPort(int eidBufferDepth)
		{
			recentEIDs = new string[Math.Max(eidBufferDepth, 1)];
		}

		public abstract bool Open();

		public abstract bool Close();

		/// <summary>
		/// The last tag number, or -1 when there is none or it does not parse.
		/// </summary>
		public virtual long getEid()
		{
			try
			{
				return Int64.Parse(lastTag);
			}
			catch (Exception)
			{
				return -1;
			}
		}

		protected void callDataReceived()
		{
			CommEvent e = DataReceived;
			if (e != null) e();
		}

		protected void callComOpened()
		{
			CommOpenedEvent e = ComOpened;
			if (e != null) e();
		}

		protected void callComClosed()
		{
			CommClosedEvent e = ComClosed;
			if (e != null) e();
		}

		protected bool isRecentEID(string eid)
		{
			return Array.IndexOf(recentEIDs, eid) >= 0;
		}

		protected void logRecentEID(string eid)
		{
			recentEIDs[nextRecent] = eid;
			nextRecent = (nextRecent + 1) % recentEIDs.Length;
		}

		/// <summary>
		/// Reads tag lines from the reader's stream on a worker thread until stopReading.
		/// </summary>
		protected void startReading(Stream stream)
		{
			reading = true;
			Thread t = new Thread(delegate() { readTags(stream); });
			t.IsBackground = true;
			t.Start();
		}

		protected void stopReading()
		{
			reading = false;
		}

		private void readTags(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			byte[] buffer = new byte[64];
			while (reading)
			{
				int n;
				try
				{
					n = stream.Read(buffer, 0, buffer.Length);
				}
				catch (TimeoutException)
				{
					continue;
				}
				catch (Exception)
				{
					break;
				}
				if (n <= 0) break;
				for (int i = 0; i < n; i++)
				{
					char c = (char) buffer[i];
					if (c == '\r' || c == '\n')
					{
						if (line.Length > 0) tagRead(line.ToString());
						line.Length = 0;
					}
					else
					{
						line.Append(c);
					}
				}
			}
			// the reader went away while we were still reading
			if (reading)
			{
				reading = false;
				callComClosed();
			}
		}

		/// <summary>
		/// A line from the reader: its digits are the tag number (e.g. "982 000123456789").
		/// </summary>
		private void tagRead(string text)
		{
			StringBuilder digits = new StringBuilder();
			foreach (char c in text)
				if (c >= '0' && c <= '9') digits.Append(c);
			string tag = digits.ToString();
			if (tag.Length == 0 || !reading || isRecentEID(tag)) return;
			logRecentEID(tag);
			lastTag = tag;
			callDataReceived();
		}
	}
}
