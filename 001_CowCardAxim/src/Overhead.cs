// Overhead: what the herd server tells about a herd (dc305.getTables), and the date and item rules.
//
// THE TABLES STRUCT (the XML-RPC struct dc305.getTables answers; the server stand-in serves <data>/tables.xml,
// the device keeps it as <Services.dirName>/<herdId>.XML, both one <value> written by Transaction.xmlEnvelopeAppend):
//   herdId string (also the name of the herd's folder and of its herd file), dairyName string,
//   blockSize int (bytes per cow block, 1280), herdAverage int (ME/10, TestDays' relative value),
//   heiferMinAge int, voluntaryWaitingPeriod int (days), scanDateItem, scanTimeItem, scanMethodItem int (0 = none),
//   itemDefs array of struct {name string, type int, offset int, length int}; element n-1 is item #n,
//   cowMap struct (optional: cmTESTDAYS_LOC, cmTESTDAYS_SPC, cmWEEKLY_LOC, cmWEEKLY_SPC),
//   protocolTable base64 (32-byte records), protocolTable64 base64 (64-byte records; wins when both), each optional,
//   techList, bredcodeList array of string (element 0 a header, then "CODE text"),
//   eventDescriptionList array of string (index = event code), entryEventsList array of int (event codes
//   that can be entered for a cow), eventTechs struct {"<event code>": array of string} (optional),
//   expertList, expertTitleList, expertTitlesTitlesList, addList, addTitleList, addTitleTitleList array of string,
//   breedingItems, bullPens, pccItems array of int,
//   refreshTimestamp dateTime (added by the device when it refreshes).
// Item types: 0 = unsigned byte, 1 = unsigned 16-bit, 2 = unsigned 32-bit (little-endian), 3 = date and
//   41 = date entered as yyyyMMdd (both an unsigned 16-bit day number, 0 = none), 4 = text (length bytes of
//   Overhead.encoding, padded with spaces or zeros).
// Day numbers count days from Overhead.dayZero (1980-01-01); Overhead.Today is today's.
//
// THE HERD FILE (<herdId>.HRD, served by dc305.getFileDeflated("<herdId>.HRD")): one block of blockSize bytes
// per cow, in any order:
//   0..3      cow id, unsigned 32-bit little-endian (item #1 "ID"); 0 = an empty block; 4..7 unused
//   8..0x2FF  the other items, where itemDefs put them
//   0x300     16 test days of 10 bytes (TestDays.cs), 928: 64 weekly weights of 1 byte (WeeklyMilkWeights.cs)
//   1024      16 events of 16 bytes, oldest first: day number u16, event code u16, remark 12 bytes text;
//             day 0 ends the list
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using CowCardAxim;

public class ItemDef
{
	public string name;
	public int iType;
	public int offset;
	public int length;

	public ItemDef(Hashtable def)
	{
		name = (string)def["name"];
		iType = (int)def["type"];
		offset = (int)def["offset"];
		length = (int)def["length"];
	}
}

public class Overhead
{
	/// <summary>Single-byte: Transaction writes line.Length bytes.</summary>
	public static Encoding encoding = Encoding.GetEncoding(28591);
	public static DateTime dayZero = new DateTime(1980, 1, 1);
	/// <summary>Today's day number, from the clock at start; tests may pin it.</summary>
	public static int Today = (DateTime.Today - dayZero).Days;

	// 1-based item numbers found by name in itemDefs; 0 = the herd has no such item
	public static int NPEN, NLACT, NRC, NCDAT, NBDAT, NDDAT, NDCC, DIM, NFDAT;

	public string herdId;
	public string dairyName;
	public ItemDef[] itemDefs;
	public int[] breedingItems;
	public int blockSize;
	public int herdAverage;
	public Hashtable cowMap;
	public byte[] protocolTable;
	public byte[] protocolTable64;
	public Protocols protocolMap;
	public ArrayList techList, bredcodeList, entryEventsList, eventDescriptionList;
	public Hashtable eventTechs;
	public ArrayList expertList, expertTitleList, expertTitlesTitlesList, addList, addTitleList, addTitleTitleList;
	public int heiferMinAge, voluntaryWaitingPeriod;
	public DateTime refreshTimestamp = new DateTime(0);
	public int scanDateItem, scanTimeItem, scanMethodItem;
	int[] bullPens, pccItems;

	public Overhead(Hashtable tables)
	{
		herdId = (string)tables["herdId"];
		dairyName = (string)tables["dairyName"];
		blockSize = (int)tables["blockSize"];
		herdAverage = number(tables, "herdAverage");
		heiferMinAge = number(tables, "heiferMinAge");
		voluntaryWaitingPeriod = number(tables, "voluntaryWaitingPeriod");
		scanDateItem = number(tables, "scanDateItem");
		scanTimeItem = number(tables, "scanTimeItem");
		scanMethodItem = number(tables, "scanMethodItem");
		if (tables["refreshTimestamp"] != null) refreshTimestamp = (DateTime)tables["refreshTimestamp"];

		ArrayList defs = (ArrayList)tables["itemDefs"];
		itemDefs = new ItemDef[defs.Count];
		for (int i = 0; i < defs.Count; i++) itemDefs[i] = new ItemDef((Hashtable)defs[i]);

		cowMap = (Hashtable)tables["cowMap"];
		protocolTable = (byte[])tables["protocolTable"];
		protocolTable64 = (byte[])tables["protocolTable64"];
		techList = (ArrayList)tables["techList"];
		bredcodeList = (ArrayList)tables["bredcodeList"];
		eventDescriptionList = (ArrayList)tables["eventDescriptionList"];
		entryEventsList = (ArrayList)tables["entryEventsList"];
		eventTechs = (Hashtable)tables["eventTechs"];
		expertList = (ArrayList)tables["expertList"];
		expertTitleList = (ArrayList)tables["expertTitleList"];
		expertTitlesTitlesList = (ArrayList)tables["expertTitlesTitlesList"];
		addList = (ArrayList)tables["addList"];
		addTitleList = (ArrayList)tables["addTitleList"];
		addTitleTitleList = (ArrayList)tables["addTitleTitleList"];
		breedingItems = numbers(tables["breedingItems"]);
		bullPens = numbers(tables["bullPens"]);
		pccItems = numbers(tables["pccItems"]);

		NPEN = itemNumber("PEN");
		NLACT = itemNumber("LACT");
		NRC = itemNumber("RC");
		NCDAT = itemNumber("CDAT");
		NBDAT = itemNumber("BDAT");
		NDDAT = itemNumber("DDAT");
		NDCC = itemNumber("DCC");
		DIM = itemNumber("DIM");
		NFDAT = itemNumber("FDAT");

		protocolMap = new Protocols(this);
	}

	static int number(Hashtable tables, string key)
	{
		return tables[key] == null ? 0 : (int)tables[key];
	}

	static int[] numbers(object list)
	{
		if (list == null) return new int[0];
		return (int[])((ArrayList)list).ToArray(typeof(int));
	}

	/// <summary>
	/// The 1-based number of the item of that name; 0 when there is none.
	/// </summary>
	public int itemNumber(string name)
	{
		for (int i = 0; i < itemDefs.Length; i++)
		{
			if (name.Equals(itemDefs[i].name)) return i + 1;
		}
		return 0;
	}

	public bool isBullPen(int pen)
	{
		return Array.IndexOf(bullPens, pen) >= 0;
	}

	/// <summary>
	/// A cow id is a whole number from 1 up.
	/// </summary>
	public bool isValidId(string id)
	{
		uint n;
		return UInt32.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out n) && n > 0;
	}

	/// <summary>
	/// What a "dot id" expands to is the herd server's rule; the id is used as typed.
	/// </summary>
	public string expandDotID(string id)
	{
		return id;
	}

	/// <summary>
	/// The technicians for an event, null when it has none. Its callers pass 0 as the second argument.
	/// </summary>
	public string[] loadEventTechs(int eventCode, int unused)
	{
		ArrayList techs = (ArrayList)eventTechs[eventCode.ToString()];
		if (techs == null) return null;
		return (string[])techs.ToArray(typeof(string));
	}

	/// <summary>
	/// The six "PCC" values shown for a scanned cow: the items named by pccItems, "" past its end.
	/// </summary>
	public static string[] getPCCItems(CowRecord cow)
	{
		string[] result = new string[6];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = i < cow.overhead.pccItems.Length ? cow.getItemAsString(cow.overhead.pccItems[i]) : "";
		}
		return result;
	}

	/// <summary>
	/// Whether text is a value for an item of that type.
	/// </summary>
	public static bool isValidData(int itemType, string text)
	{
		NumberStyles none = NumberStyles.None;
		CultureInfo inv = CultureInfo.InvariantCulture;
		DateTime d;
		switch (itemType)
		{
			case 0: byte b; return Byte.TryParse(text, none, inv, out b);
			case 1: ushort s; return UInt16.TryParse(text, none, inv, out s);
			case 2: uint u; return UInt32.TryParse(text, none, inv, out u);
			case 3: return DateTime.TryParseExact(text, new string[] { "M/d/yyyy", "M/d/yy" }, inv, DateTimeStyles.None, out d);
			case 41: return DateTime.TryParseExact(text, "yyyyMMdd", inv, DateTimeStyles.None, out d);
			default: return text.IndexOf('"') < 0;
		}
	}

	/// <summary>
	/// 10 x the somatic cell linear score of scc (thousands of cells per ml): log2(scc/100)+3, at least 0.
	/// </summary>
	public static int SteveLog(int scc)
	{
		if (scc <= 0) return 0;
		double ls = Math.Log(scc / 100.0, 2) + 3;
		return ls <= 0 ? 0 : (int)Math.Round(ls * 10);
	}

	public static DateTime dateForDays(int days)
	{
		return dayZero.AddDays(days);
	}

	public static string asDC305DateDisplayString(DateTime date)
	{
		return date.ToString("MM/dd/yy", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The date offsetDays from date, as an event remark.
	/// </summary>
	public static string asDC305DateString(DateTime date, int offsetDays)
	{
		return date.AddDays(offsetDays).ToString("M/d/yy", CultureInfo.InvariantCulture);
	}

	public static string asDC305UniversalDateString(DateTime date)
	{
		return date.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
	}

	public static string asType41DateString(DateTime date)
	{
		return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
	}

	public static string asHiResDC305TimeString(DateTime date)
	{
		return date.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
	}
}

/// <summary>
/// A test date: the fresh date plus the days in milk.
/// </summary>
public class DC305Date
{
	public DateTime date;

	public DC305Date(DateTime freshDate, int dim)
	{
		date = freshDate.AddDays(dim);
	}

	public override string ToString()
	{
		return Overhead.asDC305DateDisplayString(date);
	}
}

/// <summary>
/// The row type of a daily milk weight matrix (MatrixPropertyDescriptor shows its cells in tenths).
/// </summary>
public class DailyMilkWeights : ArrayList
{
}
