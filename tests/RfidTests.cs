/*
 * Tests RFID tag entry in the main window. TagReader creates a socat pty pair, and environment
 * variables point the program's com port or Bluetooth stream at one end. A Parlor is started on
 * herd H1 with EIDs, RFID is switched on from its menu, and tag lines are written to the other
 * end. Results are read from the model behind the testing grid and from the RFID menu text, which
 * moves between "Enable RFID" and "RFID IS ON". The nested usings dispose Parlor before TagReader,
 * so the window closes while the pty pair still exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PocketTester;
using Xunit;

/// <summary>
/// PocketTester's RFID jobs from new Form1() (see Parlor), the reader being one end of a socat
/// pty pair that COM_PORT_MAP or BLUETOOTH_STREAM points at; the test writes tag lines to the
/// other end. Herd H1: cows 101 and 103 carry EIDs 982000000000101/103, 102 has none.
/// </summary>
public class RfidTests
{
	/// <summary>
	/// These are indices into the setup form's com port list, which Start selects.
	/// </summary>
	const int COM3 = 2, COM5 = 4, AUTO = 8, PSION = 10;

	[Fact]
	public void EnablingOnAComPortPutsAKnownCowsTagInTheGrid()
	{
		using (TagReader r = new TagReader())
		using (Parlor p = Start(COM3, "COM3:=" + r.Port))
		{
			Enable(p);
			// The reader line separates the 982 prefix with a space, while the master list holds
			// the EID as one number.
			r.Send("982 000000000101");
			Assert.True(p.Pump(() => Cow(p, 0) == "101"), "tag entered");
			Ui.Shot("rfid-known-cow");
			Assert.Equal("", Cow(p, 1));
			p.Grid().CurrentCell = new DataGridCell(0, 2);
			p.Keypad("452");
			// A tag read while the too-high weight 45.2 sits in row 0 raises the weight check, and
			// the refused weight stays in place.
			r.Send("982 000000000103");		// a tag while the weight is too high
			Assert.True(p.Pump(() => p.Seen("45.2 > 25")), "weight refused");
			// A condition that never holds makes this a plain one-second wait.
			Ui.Pump(() => false, 1);		// a second for the read to be dealt with
			Ui.Shot("rfid-weight-refused");
			Assert.Equal("45.2", p.Model().getStallTurn(0, 0).Weight);
		}
	}

	[Fact]
	public void TheSameTagTwiceInARowIsEnteredOnce()
	{
		using (TagReader r = new TagReader())
		using (Parlor p = Start(COM3, "COM3:=" + r.Port))
		{
			Enable(p);
			r.Send("982 000000000101");
			// Two identical reads in a row give one entry, so 103 goes to row 1. A later 101 read
			// after another tag counts as a new read and raises the duplicate question.
			r.Send("982 000000000101");
			r.Send("982 000000000103");
			Assert.True(p.Pump(() => Cow(p, 1) == "103"), "second cow entered");
			Assert.Equal(new string[] { "101", "103", "" }, new string[] { Cow(p, 0), Cow(p, 1), Cow(p, 2) });
			r.Send("982 000000000101");
			Assert.True(p.Pump(() => p.Seen("Cow 101 already entered")), "duplicate asked");
		}
	}

	[Fact]
	public void AnUnknownTagAsksForHerIdLogsItAndRemembersHer()
	{
		using (TagReader r = new TagReader())
		using (Parlor p = Start(COM3, "COM3:=" + r.Port))
		{
			int asked = 0;
			p.onDialog = f => {
				if (!(f is InitEidForm)) return false;
				asked++;
				Ui.Shot("rfid-unknown-eid");
				// The unknown EID is given id 555 on the form's keypad.
				Ui.Press(f, "5", "5", "5", "Ent");
				return true;
			};
			p.answer = (caption, text) => text.Contains("not in herd") ? DialogResult.Yes : DialogResult.OK;
			Enable(p);
			r.Send("982 000000000555");
			Assert.True(p.Pump(() => Cow(p, 0) == "555"), "id entered");
			// The new pairing is written to NewEids.csv in My Documents as "id,eid", ending with
			// CRLF.
			Assert.Equal("555,982000000000555\r\n", File.ReadAllText(Path.Combine(p.docs, "NewEids.csv")));
			r.Send("982 000000000101");
			r.Send("982 000000000555");
			Assert.True(p.Pump(() => Cow(p, 2) == "555"), "known the second time");
			// The third read of tag 555 fills row 2 without a prompt, so the typed id was kept for
			// that EID.
			Assert.Equal(1, asked);
		}
	}

	[Fact]
	public void AutoChoosesTheScannerOnceThenReconnectsFromBluetoothTxt()
	{
		using (TagReader r = new TagReader())
		using (Parlor p = Start(AUTO, null))
		{
			// An empty network list stands for Bluetooth being off.
			Franson.BlueTools.Manager.GetManager().Networks = new Franson.BlueTools.Network[0];	// Bluetooth off
			p.onDialog = f => {
				if (!(f is Serial.SetupBlueToothForm)) return false;
				Ui.Shot("rfid-no-bluetooth");
				Ui.Press(f, "Cancel");
				return true;
			};
			p.Click("menuItemRFID");
			Assert.True(p.Pump(() => p.Seen("Index was outside") && RfidMenu(p) == "Enable RFID"), "no network, cancelled");
			int[] chosen = Bluetooth(p, r);
			Enable(p);
			// The scanner chooser was shown once, and the chosen Scanner B's address is saved in
			// bluetooth.txt.
			Assert.Equal(1, chosen[0]);
			Assert.Contains("00:0B", File.ReadAllText(BluetoothTxt()));
			r.Send("982 000000000101");
			Assert.True(p.Pump(() => Cow(p, 0) == "101"), "tag entered");
			p.Click("menuItemDisableRFID");
			Assert.True(p.Pump(() => RfidMenu(p) == "Enable RFID"), "disabled");
			Enable(p);
			// Enabling again reconnects from bluetooth.txt without showing the chooser, so the
			// count stays at 1.
			Assert.Equal(1, chosen[0]);
		}
	}

	[Fact]
	public void PsionReadsTagsFromItsBuiltInReader()
	{
		using (TagReader r = new TagReader())
		using (Parlor p = Start(PSION, "COM11:=" + r.Port))
		{
			Enable(p);
			r.Send("982 000000000103");
			Assert.True(p.Pump(() => Cow(p, 0) == "103"), "tag entered");
		}
	}

	[Fact]
	public void DisableRfidStopsReadingTags()
	{
		using (TagReader r = new TagReader())
		using (Parlor p = Start(COM3, "COM3:=" + r.Port))
		{
			Enable(p);
			p.Click("menuItemDisableRFID");
			// Disabling sets the rfidPort field to null and switches off the Disable RFID item.
			Assert.True(p.Pump(() => RfidMenu(p) == "Enable RFID" && Ui.Get(p.form, "rfidPort") == null), "disabled");
			Assert.False(((MenuItem)Ui.Get(p.form, "menuItemDisableRFID")).Enabled);
			r.Send("982 000000000101");
			// The wait gives a tag that is still read 1.5 s to reach the grid. The stall must
			// still be empty afterwards.
			DateTime until = DateTime.Now.AddSeconds(1.5);
			p.Pump(() => DateTime.Now > until);
			Assert.Equal("", Cow(p, 0));
		}
	}

	[Fact]
	public void ResetRfidForgetsTheScannerAndReEnablesAfterItsTimer()
	{
		using (TagReader r = new TagReader())
		using (Parlor p = Start(AUTO, null))
		{
			int[] chosen = Bluetooth(p, r);
			Enable(p);
			p.Click("menuItemResetRFID");
			// Reset deletes bluetooth.txt and turns RFID off at once. When it comes back on, the
			// scanner chooser has to be shown a second time.
			Assert.False(File.Exists(BluetoothTxt()));
			Assert.Equal("Enable RFID", RfidMenu(p));
			Assert.True(p.Pump(() => RfidMenu(p) == "RFID IS ON"), "re-enabled");
			Assert.Equal(2, chosen[0]);
		}
	}

	[Fact]
	public void EnablingOnAPortThatCannotOpenShowsTheScannerDown()
	{
		// The port maps onto a path that does not exist, so opening it fails. The port is dropped,
		// and the Enable item is left usable.
		using (Parlor p = Start(COM5, "COM5:=/nonexistent/tty"))
		{
			p.Click("menuItemRFID");
			Environment.SetEnvironmentVariable("COM_PORT_MAP", null);
			Assert.True(p.Pump(() => Ui.Get(p.form, "rfidPort") == null), "port dropped");
			Assert.Equal("Enable RFID", RfidMenu(p));
			Assert.True(((MenuItem)Ui.Get(p.form, "menuItemRFID")).Enabled);
		}
	}

	[Fact]
	public void WithNoPortChosenTheReaderIsOnCom8()
	{
		// Index -1 leaves no com port selected, and the reader is then opened on COM8.
		using (TagReader r = new TagReader())
		using (Parlor p = Start(-1, "COM8:=" + r.Port))
		{
			Enable(p);
			r.Send("982 000000000101");
			Assert.True(p.Pump(() => Cow(p, 0) == "101"), "tag entered");
		}
	}

	/// <summary>A started window on herd H1 with the Setup com port at this index.</summary>
	static Parlor Start(int comPort, string portMap)
	{
		// COM_PORT_MAP entries take the form "COMn:=host path". null leaves no mapping.
		Environment.SetEnvironmentVariable("COM_PORT_MAP", portMap);
		// A bluetooth.txt left by an earlier test would skip the scanner chooser.
		File.Delete(BluetoothTxt());
		Parlor p = new Parlor(true);
		// The H1 master list is rewritten so that cows 101 and 103 carry EIDs.
		p.MasterList("H1", "101,1,2,False,982000000000101,30,0", "102,1,3,False,0,0,0", "103,2,1,False,982000000000103,25,0");
		p.Start();
		((SetupForm)Ui.Get(p.form, "setupForm")).comboBoxComPort.SelectedIndex = comPort;
		return p;
	}

	static void Enable(Parlor p)
	{
		p.Click("menuItemRFID");
		Assert.True(p.Pump(() => RfidMenu(p) == "RFID IS ON"), "RFID on");
	}

	/// <summary>Scanners A and B around, B's stream the reader; the user picks B. Counts the choices.</summary>
	static int[] Bluetooth(Parlor p, TagReader r)
	{
		Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", "Scanner A=00:0A,Scanner B=00:0B");
		Environment.SetEnvironmentVariable("BLUETOOTH_STREAM", r.Port);
		// An array lets the handler count the choices while the caller reads the count.
		int[] chosen = { 0 };
		p.onDialog = f => {
			if (!(f is Serial.SetupBlueToothForm)) return false;
			chosen[0]++;
			ListBox devices = (ListBox)Ui.Get(f, "deviceList");
			// The handler waits until both scanners are listed before selecting index 1, Scanner
			// B.
			p.Pump(() => devices.Items.Count == 2);
			Ui.Shot("rfid-choose-scanner");
			devices.SelectedIndex = 1;
			return true;
		};
		return chosen;
	}

	static string BluetoothTxt()
	{
		return Path.Combine(CowCardAxim.NativeMethods.programFolder(), "bluetooth.txt");
	}

	static string Cow(Parlor p, int row)
	{
		return p.Model().getStallTurn(0, row).Cow;
	}

	static string RfidMenu(Parlor p)
	{
		return ((MenuItem)Ui.Get(p.form, "menuItemRFID")).Text;
	}
}

/// <summary>
/// A tag reader: a socat pty pair. The program opens Port; Send writes a tag line to the other end.
/// </summary>
sealed class TagReader : IDisposable
{
	public string Port, reader;
	Process socat;

	public TagReader()
	{
		// With -d -d, socat writes a "PTY is" line to standard error for each pty it creates.
		ProcessStartInfo si = new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0");
		si.UseShellExecute = false;
		si.RedirectStandardError = true;
		socat = Process.Start(si);
		List<string> ptys = new List<string>();
		DateTime deadline = DateTime.Now.AddSeconds(10);
		// The deadline is checked only between lines, since ReadLine blocks until a line or end of
		// stream.
		while (ptys.Count < 2 && DateTime.Now < deadline)
		{
			string line = socat.StandardError.ReadLine();
			if (line == null) break;
			int at = line.IndexOf("PTY is ");
			if (at >= 0) ptys.Add(line.Substring(at + 7).Trim());
		}
		Assert.Equal(2, ptys.Count);
		// The program opens the first pty, and Send writes to the second.
		Port = ptys[0];
		reader = ptys[1];
	}

	public void Send(string line)
	{
		// The pty is opened again for each Send, and every tag is sent as one line ending in CRLF.
		using (FileStream fs = new FileStream(reader, FileMode.Open, FileAccess.Write))
		{
			byte[] b = Encoding.ASCII.GetBytes(line + "\r\n");
			fs.Write(b, 0, b.Length);
		}
	}

	public void Dispose()
	{
		// Errors are ignored, so cleanup goes on even if socat has already exited.
		try { socat.Kill(); socat.WaitForExit(5000); } catch (Exception) { }
		Environment.SetEnvironmentVariable("COM_PORT_MAP", null);
		Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", null);
		Environment.SetEnvironmentVariable("BLUETOOTH_STREAM", null);
		// bluetooth.txt is deleted so that a scanner chosen here does not carry over to the next
		// test.
		File.Delete(Path.Combine(CowCardAxim.NativeMethods.programFolder(), "bluetooth.txt"));
	}
}
