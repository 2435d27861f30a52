/*
 * Drives the main form, Form1, through its server-backed jobs. Each test runs inside a
 * PocketTesterRun, which starts Stubs.HerdServer in a fresh temp folder on a probed loopback port
 * and points the program at it and at temp card and documents folders through environment
 * variables. The form lives on the test thread, so every check goes through Pump, which keeps
 * processing window messages until the condition holds. Meanwhile DialogAnswerer's background
 * thread closes each modal window and records message boxes as "caption|text" for the assertions.
 * Tests change what the server reports by rewriting files in its data folder, and cut it off by
 * stopping it or by putting an HttpListener on its port.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Nwc.XmlRpc;
using PocketTester;
using Xunit;

/// <summary>
/// PocketTester's jobs that talk to the herd server, run from new Form1() against the stand-in
/// on a free loopback port (HERD_SERVER_PORT), with the dialogs they raise answered.
/// </summary>
public class ServerJobsTests
{
	[Fact]
	public void LoadsHerdAtStartAndRefreshSwitchesHerdOrPromptsRetry()
	{
		using (PocketTesterRun run = new PocketTesterRun())
		{
			run.Open();
			// Pump polls this condition for up to 30 s and counts an exception as not yet true, so
			// a master list still being written does not end the wait; the message names the wait
			// that timed out.
			Assert.True(run.Pump(() => run.MasterListLines() == 4 && run.Rows("dataGridHerd") == 3), "herd loaded at start");
			Assert.Equal("H1", Turn.herdcode);

			// Rewriting herdcode.txt in the server's data folder changes the herd the server
			// answers with, so the next refresh brings in H2 while H1 is open.
			File.WriteAllText(Path.Combine(run.data, "herdcode.txt"), "H2");
			run.Click("menuItemRefresh");
			Assert.True(run.Pump(() => "H2".Equals(Turn.herdcode) && run.MasterListLines() == 4 && run.Rows("dataGridHerd") == 3), "switched to H2");
			Assert.Contains(run.dialogs.Seen, s => s.Contains("incoming herd (H2) is not the currently opened herd (H1)"));

			// With the server stopped, the refresh cannot connect; the default Answer replies No
			// to any text containing "retry?", so the retry is declined.
			run.server.Stop();
			run.Click("menuItemRefresh");
			Assert.True(run.Pump(() => run.dialogs.Seen.Exists(s => s.StartsWith("Refresh|Can not connect to DairyComp!"))), "retry prompt");
		}
	}

	[Fact]
	public void DeliversPostedTurnsAndShowsFault98()
	{
		using (PocketTesterRun run = new PocketTesterRun())
		{
			// Setting the herd code before the form exists lets getMasterList give the herd's
			// folder, so a zapped turn can be seeded there for the zapped grid to show once
			// loaded.
			Turn.setHerdcode("H1");
			string herdDir = Turn.getMasterList().DirectoryName;
			run.WriteTurn(Path.Combine(herdDir, "20261214_05_00_00-s2.zap"), "103");
			run.Open();
			Assert.True(run.Pump(() => run.MasterListLines() == 4 && run.Rows("dataGridZapped") == 1), "herd loaded");
			run.WriteTurn(Path.Combine(herdDir, "20261214_06_00_00-s1.post"), "101", "102");
			Turn.logValidationError("999", "not in herd");

			run.Click("menuItemDeliverPosts");
			Assert.True(run.Pump(() => run.dialogs.Seen.Exists(s => s.Contains("have been delivered"))), "delivered");
			// The server stores each delivered turn as a numbered XML file in its turns folder;
			// this is the first delivery, so it is turn-0001.
			Hashtable stored = ObjectSerializer.xmlDeserializePublicFields(Path.Combine(run.data, "turns", "turn-0001.xml"));
			Assert.Equal("H1", stored["herdcode"]);
			Assert.Equal(new ArrayList(new object[] { "101", "102" }), stored["cows"]);
			// One delivery clears the posted list, the zapped list and the validation error log
			// together.
			Assert.Empty(Turn.getPostedFiles());
			Assert.Empty(Turn.getZappedFiles());
			Assert.True(run.Pump(() => run.Rows("dataGridZapped") == 0), "zapped tab emptied");
			Assert.Empty(Turn.getValidationErrorsList());
			// The posted file is renamed to .dlv, copied to the server's posted folder and removed
			// from the herd folder.
			Assert.True(File.Exists(Path.Combine(run.data, "posted", "20261214_06_00_00-s1.dlv")), "archive uploaded");
			Assert.False(File.Exists(Path.Combine(herdDir, "20261214_06_00_00-s1.dlv")), "archive removed");

			// With the server now on H9 while H1 is open, the next delivery is refused with the
			// message checked below and the new .post file stays.
			File.WriteAllText(Path.Combine(run.data, "herdcode.txt"), "H9");
			run.WriteTurn(Path.Combine(herdDir, "20261214_07_00_00-s1.post"), "104");
			run.Click("menuItemDeliverPosts");
			Assert.True(run.Pump(() => run.dialogs.Seen.Exists(s => s.StartsWith("Deliver Posts|PTCleaner does not have the master list"))), "fault 98");
			Assert.Single(Turn.getPostedFiles());
		}
	}

	[Fact]
	public void UpdateCheckFetchesLicenceAndOffersProgramUpdate()
	{
		using (PocketTesterRun run = new PocketTesterRun())
		{
			// The served licence document must reach the card byte for byte, and its signature
			// must fail verification.
			string served = "<struct><member><name>signature</name><value>00</value></member>"
				+ "<member><name>uuid</name><value>*</value></member></struct>";
			File.WriteAllText(Path.Combine(run.data, "Demo.XML"), served);
			File.WriteAllText(Path.Combine(run.data, "updates.txt"), "3");
			// Browser must run before Open so that PATH already holds the scripted Iexplore.exe
			// when the form starts the update page.
			string opened = run.Browser();
			// Yes to every message box accepts the update offer, which is what leads to the
			// browser being started.
			run.dialogs.Answer = (caption, text) => DialogResult.Yes;
			run.Open();
			// The card path is built the same way the program builds it, so the check reads the
			// file the program wrote.
			string card = CowCardAxim.NativeMethods.hostPath(@"\" + BRINENOR.StorageCard.getSDCardDir() + @"\Demo.xml");
			Assert.True(run.Pump(() => run.dialogs.Seen.Exists(s => s.StartsWith("There is a new version!|"))), "update offered");
			Assert.Equal(served, File.ReadAllText(card));
			Assert.Equal("Certificate failed to verify", License.getLicense().FullPermission);
			// The script writes the address with echo, which adds the trailing newline.
			Assert.True(run.Pump(() => File.Exists(opened) && File.ReadAllText(opened) == "http://127.0.0.1:" + run.port + "/PT305\n"), "update page");
		}
	}

	[Fact]
	public void TestNetworkGivesAResultPerLine()
	{
		using (PocketTesterRun run = new PocketTesterRun())
		{
			run.Open();
			Assert.True(run.Pump(() => run.MasterListLines() == 4), "herd loaded");
			Hashtable results = run.TestNetwork();
			Assert.Equal("True", results["Pings DC305"]);
			Assert.Equal("True", results["Get Cows"]);
			Assert.Equal("True", results["Newest License"]);

			run.server.Stop();
			// A plain page on the herd server's port gives the checks an HTTP server that is not
			// the herd server, unlike the stopped server before.
			HttpListener other = Loopback.OtherServer(run.port);
			try
			{
				results = run.TestNetwork();
				Assert.Equal("False", results["Pings DC305"]);
				Assert.Equal("Comm failed", results["Newest License"]);
			}
			finally
			{
				// Closing the listener makes the serving thread's GetContext throw, and that
				// thread swallows the exception and ends.
				other.Close();
			}
		}
	}

	[Fact]
	public void WebUpdateOpensTheUpdatePage()
	{
		using (PocketTesterRun run = new PocketTesterRun())
		{
			string opened = run.Browser();
			run.Open();
			Assert.True(run.Pump(() => run.MasterListLines() == 4), "herd loaded");
			run.Click("menuItemWebUpdate");
			// Web Update closes or hides the form before the browser call is checked.
			Assert.True(run.Pump(() => run.form.IsDisposed || !run.form.Visible), "closes");
			Assert.True(run.Pump(() => File.Exists(opened) && File.ReadAllText(opened) == "http://www.vendor.example/PT305.htm\n"), "browser started");
			// CreateProcess is expected to report false for a missing program rather than throw.
			Assert.False(CowCardAxim.NativeMethods.CreateProcess("no-such-program.exe", "", new CowCardAxim.NativeMethods.ProcessInfo()));
		}
	}
}

/// <summary>Temp folders and the herd server stand-in on a free loopback port pair.</summary>
static class Loopback
{
	public static string TempDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "pt-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// Binding port 0 gets a free loopback port from the OS, which is released and reused for the
	/// server; another process can take it in between, so a failed start retries with a new port
	/// and rethrows on the 22nd failure (tries 21).
	/// </summary>
	public static Stubs.HerdServer StartServer(string dataDir, out int port)
	{
		for (int tries = 0; ; tries++)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Stubs.HerdServer server = new Stubs.HerdServer(dataDir, port);
			try
			{
				server.Start();
				return server;
			}
			catch (Exception)
			{
				if (tries > 20) throw;
			}
		}
	}

	/// <summary>Something else answering HTTP on the port: a web page.</summary>
	public static HttpListener OtherServer(int port)
	{
		HttpListener other = new HttpListener();
		other.Prefixes.Add("http://127.0.0.1:" + port + "/");
		other.Start();
		// Serves the same page to every request until Close makes GetContext throw.
		Thread web = new Thread(delegate () {
			try
			{
				while (true)
				{
					HttpListenerContext ctx = other.GetContext();
					byte[] page = System.Text.Encoding.ASCII.GetBytes("<html><body>router</body></html>");
					ctx.Response.OutputStream.Write(page, 0, page.Length);
					ctx.Response.Close();
				}
			}
			catch (Exception) { }
		});
		web.IsBackground = true;
		web.Start();
		return other;
	}
}

/// <summary>Answers the modal dialogs the program opens (from any thread) and records them as
/// "caption|text".</summary>
sealed class DialogAnswerer : IDisposable
{
	/// <summary>
	/// Appended under its own lock by the watcher thread; tests read it while pumping.
	/// </summary>
	public System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();
	/// <summary>The answer to a message box; other dialogs (milking number, herd choice) get OK.</summary>
	public Func<string, string, DialogResult> Answer = (caption, text) => text.Contains("retry?") ? DialogResult.No : DialogResult.OK;
	/// <summary>Called for a TestNetworkForm before it is closed, once its Exit is enabled.</summary>
	public Action<Form> OnTestNetwork;
	/// <summary>
	/// Volatile so the watcher thread sees the write made by Dispose.
	/// </summary>
	volatile bool stop;
	Thread watcher;

	public DialogAnswerer()
	{
		watcher = new Thread(watch);
		watcher.IsBackground = true;
		watcher.Start();
	}

	/// <summary>
	/// Every 100 ms, copies the open-forms list and closes each visible modal form once. Message
	/// boxes are recognised through the private MessageBoxForm type and its msgbox_text field;
	/// their text is recorded and handed to Answer. Any other modal form gets OK.
	/// </summary>
	void watch()
	{
		FieldInfo textField = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
			.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
		ArrayList answered = new ArrayList();
		while (!stop)
		{
			Thread.Sleep(100);
			Form[] open = Ui.OpenForms();
			// OpenForms returns null when the list changed while being copied; that round is
			// skipped.
			if (open == null) continue;
			foreach (Form f in open)
			{
				if (f == null || !f.Modal || !f.Visible || answered.Contains(f)) continue;
				DialogResult result = DialogResult.OK;
				if (textField.DeclaringType.IsInstanceOfType(f))
				{
					string text = (string)textField.GetValue(f);
					lock (Seen) Seen.Add(f.Text + "|" + text);
					result = Answer(f.Text, text);
				}
				else if (f is TestNetworkForm)
				{
					// The last control is taken as Exit; the form is left open until it is
					// enabled, so OnTestNetwork sees finished results.
					Control exit = f.Controls[f.Controls.Count - 1];
					if (!exit.Enabled) continue;
					if (OnTestNetwork != null) OnTestNetwork(f);
				}
				// Remembered so a form whose close is still pending is not answered again next
				// round.
				answered.Add(f);
				Form form = f;
				// DialogResult is set on the form's own thread, which ends its modal loop; a form
				// already gone throws and is ignored.
				try { form.BeginInvoke((MethodInvoker)delegate { form.DialogResult = result; }); }
				catch (Exception) { }
			}
		}
	}

	public void Dispose()
	{
		stop = true;
		watcher.Join();		// its last round must not answer the next test's dialogs
	}
}

/// <summary>A PocketTester with its own storage card and a herd server holding herd H1 (3 cows).</summary>
sealed class PocketTesterRun : IDisposable
{
	/// <summary>
	/// path keeps the PATH that Browser replaced so that Dispose can restore it.
	/// </summary>
	public string root, data, path;
	public int port;
	public Stubs.HerdServer server;
	public Form1 form;
	public DialogAnswerer dialogs = new DialogAnswerer();

	/// <summary>
	/// Server files and environment variables must exist before Open builds Form1. Turn.herdcode is
	/// static, so it is cleared to keep an earlier test's herd from carrying over, and the licence
	/// is reloaded for the same reason.
	/// </summary>
	public PocketTesterRun()
	{
		root = Loopback.TempDir();
		data = Path.Combine(root, "server");
		Directory.CreateDirectory(data);
		File.WriteAllText(Path.Combine(data, "herdcode.txt"), "H1");
		File.WriteAllText(Path.Combine(data, "cows.txt"), "101 2 0 1 80 1 982000000000101\n102 3 0 1 70 1 -\n104 4 1 2 0 0 -\n");
		server = Loopback.StartServer(data, out port);
		Environment.SetEnvironmentVariable("HERD_SERVER_PORT", port.ToString());
		Environment.SetEnvironmentVariable("STORAGE_CARD_DIR", Path.Combine(root, "Storage Card"));
		Environment.SetEnvironmentVariable("MY_DOCUMENTS_DIR", Path.Combine(root, "My Documents"));
		Turn.herdcode = null;
		License.refreshLicense();
	}

	public void Open()
	{
		form = new Form1();
		form.Show();
	}

	/// <summary>An Iexplore.exe first on the PATH that writes the address it is given to the returned file.</summary>
	public string Browser()
	{
		string bin = Path.Combine(root, "bin"), exe = Path.Combine(bin, "Iexplore.exe");
		Directory.CreateDirectory(bin);
		// A shell script that writes its first argument to a file next to itself; it needs chmod
		// and the ':' PATH separator, so it only works on Unix-like hosts.
		File.WriteAllText(exe, "#!/bin/sh\necho \"$1\" > \"$0.txt\"\n");
		System.Diagnostics.Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
		path = Environment.GetEnvironmentVariable("PATH");
		Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
		return exe + ".txt";
	}

	/// <summary>Runs the UI until the condition holds (true) or 30 s pass (false).</summary>
	public bool Pump(Func<bool> until)
	{
		return Ui.Pump(until);
	}

	public object Field(string name)
	{
		return Ui.Get(form, name);
	}

	public void Click(string menuItem)
	{
		((MenuItem)Field(menuItem)).PerformClick();
	}

	public int MasterListLines()
	{
		// -1 when no master list exists yet.
		return Turn.hasMasterList() ? File.ReadAllLines(Turn.getMasterList().FullName).Length : -1;
	}

	public int Rows(string grid)
	{
		object source = ((DataGrid)Field(grid)).DataSource;
		// -1 while the data source is not a collection, for example before loading sets it.
		return source is ICollection ? ((ICollection)source).Count : -1;
	}

	/// <summary>A turn file in Turn's format (public lists of ObjectSerializer).</summary>
	public void WriteTurn(string path, params string[] cows)
	{
		Hashtable t = new Hashtable();
		foreach (string list in new string[] { "stalls", "cows", "testWeights", "samples", "pens", "timestamps", "events", "sickCodes", "milkings" })
		{
			ArrayList values = new ArrayList();
			for (int i = 0; i < cows.Length; i++)
				values.Add(list == "cows" ? cows[i] : list == "stalls" || list == "milkings" ? (i + 1).ToString() : list == "testWeights" ? "30.5" : "");
			t[list] = values;
		}
		ObjectSerializer.xmlSerializePublicFields(t, new FileInfo(path));
	}

	/// <summary>Admin, Test Network: the result of each line once all have run.</summary>
	public Hashtable TestNetwork()
	{
		Hashtable results = new Hashtable();
		bool done = false;
		// Runs on the watcher thread once Exit is enabled; reading the grid there and setting done
		// lets Pump below finish.
		dialogs.OnTestNetwork = delegate (Form f) {
			foreach (Control c in f.Controls)
				if (c is DataGrid)
					foreach (CowCardAxim.NetworkTest test in (ICollection)((DataGrid)c).DataSource)
						results[test.Description] = test.Result;
			done = true;
		};
		// Queued so the click runs inside Pump's message processing; clicking directly would block
		// here in the modal dialog and Pump would never start.
		form.BeginInvoke((MethodInvoker)delegate { ((MenuItem)Field("menuItemTestNetwork")).PerformClick(); });
		Assert.True(Pump(() => done), "test network ran");
		return results;
	}

	public void Dispose()
	{
		// Every prompt during teardown is answered No.
		dialogs.Answer = (caption, text) => DialogResult.No;
		try
		{
			if (form != null && !form.IsDisposed)
			{
				// Setting Form1's private stopThread and pumping until myThread ends lets the
				// worker stop before the form is disposed.
				typeof(Form1).GetField("stopThread", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, true);
				Thread worker = (Thread)Field("myThread");
				Pump(() => !worker.IsAlive);
				if (!form.IsDisposed) form.Dispose();
			}
		}
		finally
		{
			dialogs.Dispose();
			server.Stop();
			Environment.SetEnvironmentVariable("HERD_SERVER_PORT", null);
			Environment.SetEnvironmentVariable("STORAGE_CARD_DIR", null);
			Environment.SetEnvironmentVariable("MY_DOCUMENTS_DIR", null);
			if (path != null) Environment.SetEnvironmentVariable("PATH", path);
			// The temp root may still hold open files, so deleting it is best effort.
			try { Directory.Delete(root, true); }
			catch (Exception) { }
		}
	}
}
