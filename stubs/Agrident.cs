// Stand-in for the Agrident reader SDK (the AIR300 reader's vendor library for Windows CE, not
// available here). Only what Serial.Air300CommPort uses. While PortOpen is true it reads tag
// lines from the serial device named by env AGRIDENT_DEVICE and raises TagdataReceived for each.
using System;
using System.Text;
using System.Threading;

namespace Agrident
{
	public class RFIDReader
	{
		public enum ReaderModelId { AIR300 }
		public enum ConnectionTypes { Serial }

		public class TAGINFOPTYPE
		{
			public string TagNumberString;
		}

		public delegate void TagdataReceivedEventHandler(TAGINFOPTYPE tagdata);
		public event TagdataReceivedEventHandler TagdataReceived;

		private Stubs.DeviceStream port;

		public RFIDReader(ReaderModelId model, ConnectionTypes connection) { }

		/// <summary>The CE registry settings the library needs; nothing to check here.</summary>
		public int REG_check_registry_entries_AIR300() { return 0; }

		public void REG_create_registry_entries_AIR300() { }

		public bool PortOpen
		{
			get { return port != null; }
			set
			{
				if (value && port == null)
				{
					try
					{
						Stubs.DeviceStream p = new Stubs.DeviceStream(Environment.GetEnvironmentVariable("AGRIDENT_DEVICE"), 9600, 500);
						port = p;
						Thread t = new Thread(delegate() { read(p); });
						t.IsBackground = true;
						t.Start();
					}
					catch (Exception) { }
				}
				else if (!value && port != null)
				{
					port.Close();
					port = null;
				}
			}
		}

		private void read(Stubs.DeviceStream p)
		{
			StringBuilder line = new StringBuilder();
			while (port == p)
			{
				int c;
				try { c = p.ReadByte(); }
				catch (TimeoutException) { continue; }
				catch (Exception) { return; }
				if (c < 0) return;
				if (c != '\r' && c != '\n') { line.Append((char) c); continue; }
				if (line.Length == 0) continue;
				TAGINFOPTYPE tag = new TAGINFOPTYPE();
				tag.TagNumberString = line.ToString().Trim();
				line.Length = 0;
				TagdataReceivedEventHandler h = TagdataReceived;
				if (h != null) h(tag);
			}
		}
	}
}
