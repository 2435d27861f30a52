using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// What the tests' window drivers share: running the UI until a condition holds, the open
/// windows, fields by name, buttons by caption and screenshots.
/// </summary>
static class Ui
{
	/// <summary>Runs the UI until the condition holds (true) or the seconds pass (false); a
	/// condition that throws counts as not holding yet.</summary>
	public static bool Pump(Func<bool> until, int seconds = 30)
	{
		DateTime deadline = DateTime.Now.AddSeconds(seconds);
		while (DateTime.Now < deadline)
		{
			Application.DoEvents();
			try
			{
				if (until()) return true;
			}
			catch (Exception) { }
			Thread.Sleep(20);
		}
		return false;
	}

	/// <summary>The open windows, or null when the list changed while it was copied (from a
	/// thread other than the UI's).</summary>
	public static Form[] OpenForms()
	{
		try
		{
			Form[] open = new Form[Application.OpenForms.Count];
			((ICollection)Application.OpenForms).CopyTo(open, 0);
			return open;
		}
		catch (Exception) { return null; }
	}

	public static object Get(object o, string name)
	{
		return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	}

	/// <summary>Clicks the visible buttons (at any depth) with these captions, in order.</summary>
	public static void Press(Control c, params string[] texts)
	{
		foreach (string text in texts)
			find(c, text).PerformClick();
	}

	static Button find(Control c, string text)
	{
		foreach (Control child in c.Controls)
		{
			if (child is Button && child.Text == text && child.Visible) return (Button)child;
			Button b = find(child, text);
			if (b != null) return b;
		}
		return null;
	}

	/// <summary>With env SHOT_DIR set, a screenshot of the screen as it is now, as name.png there.</summary>
	public static void Shot(string name)
	{
		string dir = Environment.GetEnvironmentVariable("SHOT_DIR");
		if (dir == null) return;
		Application.DoEvents();
		System.Diagnostics.Process.Start("import", "-window root " + Path.Combine(dir, name + ".png")).WaitForExit();
	}
}
