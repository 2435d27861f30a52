using System;
using System.Collections;
using System.IO;
using CowCardAxim;

/// <summary>
/// A small herd "H1" as the herd server sends it (tables struct + herd file, layout at the top of Overhead.cs),
/// as of day T. The same data is the server stand-in's sample (stubs/sample-herd). Cows:
///  101 pen 1 lact 2 RC 3, FDAT T-80, DIM 80; events FRESH T-80, BRED T-40, T-20, T-10
///  102 pen 1 lact 3 RC 1 (do not breed)        103 pen 1 lact 2 RC 5, CDAT T-160, DCC 160 (pregnant)
///  104 pen 2 lact 4 RC 6, DDAT T-30, CDAT T-230 (dry)   105 pen 3 lact 0, BDAT T-300 (heifer)
///  106 pen 1 lact 1 RC 2, FDAT T-40, DIM 40: 3 test days, 5 weekly weights   107 pen 90 (bull pen)
///  108 pen 1 lact 2 RC 3, EID 982000000000108.    Cow 999 is not in the herd.
/// </summary>
public static class HerdFixture
{
	public const string HerdId = "H1";
	public static readonly int T = (new DateTime(2026, 12, 1) - Overhead.dayZero).Days;

	// name, type, offset, length of items #1..#14
	static readonly object[,] items = {
		{"ID", 2, 0, 4}, {"PEN", 0, 8, 1}, {"LACT", 0, 9, 1}, {"RC", 0, 10, 1}, {"BDAT", 3, 12, 2}, {"FDAT", 3, 14, 2},
		{"CDAT", 3, 16, 2}, {"DDAT", 3, 18, 2}, {"DIM", 1, 20, 2}, {"DCC", 1, 22, 2}, {"EID", 4, 24, 15},
		{"SCANDT", 41, 40, 2}, {"SCANTM", 4, 42, 8}, {"SCANMT", 4, 50, 1}};

	static Hashtable S(params object[] kv)
	{
		Hashtable h = new Hashtable();
		for (int i = 0; i < kv.Length; i += 2) h[kv[i]] = kv[i + 1];
		return h;
	}

	static ArrayList L(params object[] values)
	{
		return new ArrayList(values);
	}

	/// <summary>
	/// A protocol record: event, flags (1 prompt, 2 adults only, 4 heifers only), order, description, skip.
	/// </summary>
	public static void Protocol(byte[] table, int size, int rec, int evt, int flags, int order, string desc, bool skip)
	{
		int p = rec * size;
		table[p] = (byte)evt;
		table[p + (size == 64 ? 8 : 6)] = (byte)flags;
		table[p + (size == 64 ? 9 : 7)] = (byte)(skip ? 1 : 0);
		table[p + (size == 64 ? 18 : 16)] = (byte)desc.Length;
		Overhead.encoding.GetBytes(desc, 0, desc.Length, table, p + (size == 64 ? 19 : 17));
		table[p + (size == 64 ? 32 : 30)] = (byte)order;
	}

	public static Hashtable Tables()
	{
		ArrayList defs = new ArrayList();
		for (int i = 0; i < items.GetLength(0); i++)
			defs.Add(S("name", items[i, 0], "type", items[i, 1], "offset", items[i, 2], "length", items[i, 3]));
		byte[] protocols = new byte[4 * 32];
		Protocol(protocols, 32, 1, 5, 2, 2, "PGF", false);
		Protocol(protocols, 32, 2, 5, 4, 1, "CIDR", false);
		Protocol(protocols, 32, 3, 8, 0, 3, "OLD", true);
		return S("herdId", HerdId, "dairyName", "Sample Dairy", "blockSize", 1280, "herdAverage", 2500,
			"heiferMinAge", 365, "voluntaryWaitingPeriod", 50, "scanDateItem", 12, "scanTimeItem", 13, "scanMethodItem", 14,
			"itemDefs", defs, "protocolTable", protocols,
			"techList", L("TECH", "7 Jones", "8 Smith"), "bredcodeList", L("CODE", "A AI", "N Natural"),
			"eventDescriptionList", L("", "", "", "FRESH", "HEAT", "BRED", "ABORT", "PREV", "VETCK", "PREG", "OPEN", "DRY"),
			"entryEventsList", L(4, 5, 6, 7, 8, 9, 10, 11),
			"eventTechs", S("5", L("7 Jones", "8 Smith"), "8", L("9 Dr Vet")),
			"expertList", L("HEAT", "VET"), "expertTitleList", L("HEAT", "VET"), "expertTitlesTitlesList", L("-", "Vet check"),
			"addList", L("ADD"), "addTitleList", L("ADD"), "addTitleTitleList", L("Add a cow"),
			"breedingItems", L(3, 9, 2), "bullPens", L(90), "pccItems", L(2, 3, 4, 9, 10, 8));
	}

	static void Put(byte[] b, int at, int value, int length)
	{
		for (int i = 0; i < length; i++) b[at + i] = (byte)(value >> (8 * i));
	}

	/// <summary>
	/// One cow block; values are given for items #1..#10 (dates as days before T, 0 = none).
	/// </summary>
	static byte[] Cow(int id, int pen, int lact, int rc, int bdat, int fdat, int cdat, int ddat, int dim, int dcc)
	{
		byte[] b = new byte[1280];
		int[] v = { id, pen, lact, rc, bdat, fdat, cdat, ddat, dim, dcc };
		for (int i = 0; i < v.Length; i++)
		{
			int value = (int)items[i, 1] == 3 && v[i] != 0 ? T - v[i] : v[i];
			Put(b, (int)items[i, 2], value, (int)items[i, 3]);
		}
		return b;
	}

	static void Event(byte[] b, int n, int daysAgo, int code, string remark)
	{
		int at = Events.LOC + n * Events.SIZE;
		Put(b, at, T - daysAgo, 2);
		Put(b, at + 2, code, 2);
		Overhead.encoding.GetBytes(remark, 0, remark.Length, b, at + 4);
	}

	public static byte[] HerdFile()
	{
		byte[] c101 = Cow(101, 1, 2, 3, 1500, 80, 0, 0, 80, 0);
		Event(c101, 0, 80, 3, "");
		Event(c101, 1, 40, 5, "7HO100");
		Event(c101, 2, 20, 5, "7HO200");
		Event(c101, 3, 10, 5, "7HO300");
		byte[] c103 = Cow(103, 1, 2, 5, 1400, 250, 160, 0, 250, 160);
		Event(c103, 0, 160, 5, "7HO100");
		byte[] c106 = Cow(106, 1, 1, 2, 800, 40, 0, 0, 40, 0);
		int[,] tests = { { 10, 70, 38, 31, 12, 2400, 150, 1 }, { 14, 80, 36, 30, 11, 2500, 90, 1 }, { 14, 85, 35, 30, 10, 2550, 60, 1 } };
		for (int i = 0; i < 3; i++)
		{
			int at = 0x300 + 10 * i;
			for (int j = 0; j < 5; j++) c106[at + j] = (byte)tests[i, j];
			Put(c106, at + 5, tests[i, 5], 2);
			Put(c106, at + 7, tests[i, 6], 2);
			c106[at + 9] = (byte)tests[i, 7];
		}
		byte[] weekly = { 60, 70, 78, 82, 85 };
		weekly.CopyTo(c106, 928);
		byte[] c108 = Cow(108, 1, 2, 3, 1300, 120, 0, 0, 120, 0);
		Overhead.encoding.GetBytes("982000000000108", 0, 15, c108, 24);
		MemoryStream file = new MemoryStream();
		foreach (byte[] cow in new byte[][] { c101, Cow(102, 1, 3, 1, 1800, 100, 0, 0, 100, 0), c103,
			Cow(104, 2, 4, 6, 2000, 330, 230, 30, 300, 230), Cow(105, 3, 0, 0, 300, 0, 0, 0, 0, 0), c106,
			Cow(107, 90, 2, 3, 1200, 90, 0, 0, 90, 0), c108 })
			file.Write(cow, 0, cow.Length);
		return file.ToArray();
	}

	/// <summary>
	/// The herd as the device saves it: dir/H1.HRD and dir/H1.XML. Returns the herd file's path.
	/// </summary>
	public static string MakeHerd(string dir)
	{
		Directory.CreateDirectory(dir);
		string hrd = Path.Combine(dir, HerdId + ".HRD");
		File.WriteAllBytes(hrd, HerdFile());
		File.Delete(Path.ChangeExtension(hrd, ".XML"));
		Prevayler.Transaction.xmlEnvelopeAppend(Tables(), Path.ChangeExtension(hrd, ".XML"));
		return hrd;
	}

	/// <summary>
	/// The server stand-in's data: dir/tables.xml and dir/H1.HRD.
	/// </summary>
	public static void MakeServerData(string dir)
	{
		Directory.CreateDirectory(dir);
		File.WriteAllBytes(Path.Combine(dir, HerdId + ".HRD"), HerdFile());
		File.Delete(Path.Combine(dir, "tables.xml"));
		Prevayler.Transaction.xmlEnvelopeAppend(Tables(), Path.Combine(dir, "tables.xml"));
	}

	public static string TempDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "cowcard-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// The herd opened from a new temp folder, with Overhead.Today pinned to T.
	/// </summary>
	public static Herd NewHerd()
	{
		Herd herd = new Herd(MakeHerd(TempDir()));
		Overhead.Today = T;
		return herd;
	}
}
