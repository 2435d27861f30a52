/*
 * Checks the herd model that HerdFixture builds. The tests cover reading cow items by their item
 * numbers, EID lookup, a 64-entry protocol table, breeding events, test days and weekly milk
 * weights. A last test checks that the sample herd kept with the tests matches what the fixture
 * writes now. Each test opens its own herd.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using CowCardAxim;
using Xunit;

public class CowCardModelTests
{
	[Fact]
	public void ItemsAreFoundByNameAndDecoded()
	{
		Herd herd = HerdFixture.NewHerd();
		CowRecord dry = herd.getCow("104");
		Assert.Equal(104, dry.intId);
		Assert.Equal(2, dry.getItemAsNumber(Overhead.NPEN));
		Assert.Equal(6, dry.getItemAsNumber(Overhead.NRC));
		// Dates are held as day numbers: the dry date is fixture day T minus 30.
		Assert.Equal(HerdFixture.T - 30, dry.getItemAsNumber(Overhead.NDDAT));
		Assert.Equal(Overhead.asDC305DateDisplayString(new DateTime(2026, 4, 15)), dry.getItemAsString(Overhead.NCDAT));
		Assert.Equal("", herd.getCow("105").getItemAsString(Overhead.NCDAT));
		Assert.Equal("108", herd.getIdFromEid("982000000000108"));
		Assert.Equal("982000000000108", herd.getCowFromId(108).getItemAsString(herd.overhead.itemNumber("EID")));
		Assert.Null(herd.getCowFromId(999));
		// getCowFromId gives null for an unknown id, while getCow throws.
		Assert.Throws<CowCacheException>(() => herd.getCow("999"));
		Assert.Equal(new string[] { "1", "2", "3", "120", "0", "" }, Overhead.getPCCItems(herd.getCow("108")));
	}

	[Fact]
	public void ProtocolsOfA64ByteTableFollowTheLactation()
	{
		Hashtable tables = HerdFixture.Tables();
		byte[] table64 = new byte[2 * 64];
		HerdFixture.Protocol(table64, 64, 1, 5, 2, 1, "PGF", false);
		tables.Remove("protocolTable");
		// The 64-entry table, two bytes per entry, replaces the default protocolTable before the
		// herd is opened.
		tables["protocolTable64"] = table64;
		string dir = HerdFixture.TempDir();
		Prevayler.Transaction.xmlEnvelopeAppend(tables, Path.Combine(dir, "H1.XML"));
		File.WriteAllBytes(Path.Combine(dir, "H1.HRD"), HerdFixture.HerdFile());
		Services.herd = Herd.open(dir);
		Assert.Equal("PGF", Services.herd.overhead.protocolMap.getProtocolsForEvent(5)[0].ToString());
		Assert.True(CowEventHelper.CowEventForLactationRequiresProtocol(Services.herd.getCow("101"), 5));
		// The same event needs the protocol for cow 101 but not for 105, whose lactation differs.
		Assert.False(CowEventHelper.CowEventForLactationRequiresProtocol(Services.herd.getCow("105"), 5));
	}

	[Fact]
	public void BreedingEventsComeNewestFirst()
	{
		Herd herd = HerdFixture.NewHerd();
		ArrayList bred = herd.getCow("101").getLazyEvents().asListLike(5);
		Assert.Equal(3, bred.Count);
		// Index 0 is the newest breeding, ten days before T.
		Events.Event last = (Events.Event)bred[0];
		Assert.Equal(HerdFixture.T - 10, last.days);
		Assert.Equal("7HO300", last.remark);
		Assert.Equal("11/21/26   10", last.ToString());
		// A cow never bred gives an empty list, not null.
		Assert.Empty(herd.getCow("102").getLazyEvents().asListLike(5));
	}

	[Fact]
	public void TestDaysAreDatedFromTheFreshDate()
	{
		Herd herd = HerdFixture.NewHerd();
		CowRecord cow = herd.getCow("106");
		cow.load();
		DateTime fresh = Overhead.dateForDays(cow.getItemAsNumber(Overhead.NFDAT));
		Assert.Equal(new DateTime(2026, 10, 22), fresh);
		TestDays days = new TestDays(herd.overhead, cow.Bytes, fresh, herd.overhead.herdAverage);
		Assert.Equal(3, days.Count);
		TestDay latest = (TestDay)days[0];
		Assert.Equal(38, latest.dim);
		Assert.Equal("11/29/26", latest.testDate.ToString());
		Assert.Equal(25500, latest.me);
		Assert.Equal(2.3f, latest.ls);
		Assert.Equal(102, latest.relv);
		CowRecord untested = herd.getCow("101");
		untested.load();
		// A cow without tests shows "-" for the item asked.
		Assert.Equal("-", new TestDays(herd.overhead, untested.Bytes, fresh, herd.overhead.herdAverage).getItem(2, 50, 0));
		WeeklyMilkWeights weights = new WeeklyMilkWeights(herd.overhead, cow.Bytes);
		Assert.Equal(5, weights.Count);
		Assert.Equal(35, ((WeeklyMilkWeight)weights[0]).dim);
	}

	[Fact]
	public void TheServerSampleHerdIsTheFixtureHerd()
	{
		// stubs/sample-herd is written by HerdFixture.MakeServerData; after a change of the format, delete it and run this
		string sample = Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "stubs", "sample-herd");
		// The sample is written only when absent; afterwards a fresh copy must match it byte for
		// byte.
		if (!File.Exists(Path.Combine(sample, "tables.xml"))) HerdFixture.MakeServerData(sample);
		string fresh = HerdFixture.TempDir();
		HerdFixture.MakeServerData(fresh);
		foreach (string f in new string[] { "tables.xml", "H1.HRD" })
			Assert.Equal(File.ReadAllBytes(Path.Combine(fresh, f)), File.ReadAllBytes(Path.Combine(sample, f)));
	}

	/// <summary>
	/// CallerFilePath supplies this source file's path, so the sample folder is found relative to
	/// the tests.
	/// </summary>
	static string SourceFile([CallerFilePath] string path = "")
	{
		return path;
	}
}
