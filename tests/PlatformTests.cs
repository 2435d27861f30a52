/*
 * Checks host-layer rules that the jobs rely on. Device-style paths are mapped onto folders named
 * by environment variables, forged licence signatures are refused, ID hashes use a fixed alphabet
 * and are repeatable, and transaction files are ordered by the date in their names. The path test
 * sets process-wide environment variables and clears them in its finally block, so it shares that
 * state with any other test that reads them.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using com.dranovex.lockbox;
using CowCardAxim;
using Xunit;

/// <summary>
/// The rules of the host platform layer that jobs rest on.
/// </summary>
public class PlatformTests
{
	[Fact]
	public void DevicePathsMapOntoTheCardAndMyDocumentsFolders()
	{
		// A new folder name for each run keeps these mapped folders apart from other runs, and the
		// finally block deletes it.
		string root = Path.Combine(Path.GetTempPath(), "h2-" + Guid.NewGuid().ToString("N"));
		string card = Path.Combine(root, "SD Card");
		try
		{
			Environment.SetEnvironmentVariable("STORAGE_CARD_DIR", card);
			Environment.SetEnvironmentVariable("MY_DOCUMENTS_DIR", Path.Combine(root, "docs"));
			// getSDCardDir gives only the last segment of STORAGE_CARD_DIR, here "SD Card", not
			// the full host path.
			Assert.Equal("SD Card", BRINENOR.StorageCard.getSDCardDir());
			Assert.Equal(Path.Combine(root, "docs", "NewEids.csv"), NativeMethods.hostPath(@"\My Documents\NewEids.csv"));
			Assert.Equal(Path.Combine(card, "Demo.xml"), NativeMethods.hostPath(@"\SD Card\Demo.xml"));
			// The "\SD Card" and "\Storage Card" prefixes both map onto the STORAGE_CARD_DIR
			// folder, whatever that folder is called.
			Assert.Equal(Path.Combine(card, "Demo.xml"), NativeMethods.hostPath(@"\Storage Card\Demo.xml"));
			// as the code builds card paths from getSDCardDir()/getFirstCardInfo(), without the leading '\'
			Assert.Equal(Path.Combine(card, "CowCard.BAK", "H1", "Batch"), NativeMethods.hostPath(@"SD Card/CowCard.BAK\H1\Batch"));
			// A path already rooted in the host file system keeps its root, and the backslash
			// before H1 becomes a host separator.
			Assert.Equal(Path.Combine(root, "data", "H1"), NativeMethods.hostPath(Path.Combine(root, "data") + @"\H1"));
		}
		finally
		{
			// Clearing the variables keeps later tests in the same process from inheriting this
			// mapping.
			Environment.SetEnvironmentVariable("STORAGE_CARD_DIR", null);
			Environment.SetEnvironmentVariable("MY_DOCUMENTS_DIR", null);
			// Errors from the delete are swallowed, so cleanup cannot replace the test's own
			// result.
			try { Directory.Delete(root, true); } catch (Exception) { }
		}
	}

	[Fact]
	public void TheLicenceSignatureCheckRefusesForgeries()
	{
		// The text has a wildcard uuid and an expiry far ahead, so only the signature argument can
		// make verify return false.
		string clear = "expire=20300101T00:00:00;level=3;uuid=*";
		string mod = PocketTester.License.MasterPublicMod, exp = PocketTester.License.MasterPublicExp;
		Assert.False(LockBox.verify(clear, exp, mod, ""));
		Assert.False(LockBox.verify(clear, exp, mod, "1"));
		Assert.False(LockBox.verify(clear, exp, mod, mod));
		// the padded digest itself, unsigned
		Assert.False(LockBox.verify(clear, exp, mod, "1FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF003021300906052B0E03021A05000414" + new string('0', 40)));
	}

	[Fact]
	public void IdHashesAreCapitalLettersDigitsAndDashes()
	{
		// Hashing the same input twice gives the same string, and these two inputs give different
		// ones.
		string h = LockBox.hash("device-1");
		Assert.Matches(new Regex("^[A-Z0-9-]+$"), h);
		Assert.Equal(h, LockBox.hash("device-1"));
		Assert.NotEqual(h, LockBox.hash("device-2"));
	}

	[Fact]
	public void TransactionFilesSortByTheDateInTheirNames()
	{
		string dir = Path.Combine(Path.GetTempPath(), "tx");
		string[] files = {
			Path.Combine(dir, "12-14-26.TXT"),
			Path.Combine(dir, "12-14-26-09-30-00.TXT"),
			Path.Combine(dir, "01-02-27.TXT"),
			Path.Combine(dir, "12-13-26.TXT") };
		// FileDateComparer is a non-public nested type, so it is found by reflection, and
		// CreateInstance with true can call its non-public constructor.
		Type comparer = typeof(Prevayler.Transaction).GetNestedType("FileDateComparer", BindingFlags.NonPublic);
		Array.Sort(files, (IComparer)Activator.CreateInstance(comparer, true));
		// Names are read as month-day-year, so 12-13-26 comes first and 01-02-27 comes last
		// despite its smaller leading number. A name that also carries a time of day (09-30-00)
		// sorts before the same date without one.
		Assert.Equal(new string[] { "12-13-26.TXT", "12-14-26-09-30-00.TXT", "12-14-26.TXT", "01-02-27.TXT" },
			Array.ConvertAll(files, Path.GetFileName));
	}
}
