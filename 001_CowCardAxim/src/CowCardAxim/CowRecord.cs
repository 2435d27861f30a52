using System;
using System.IO;

namespace CowCardAxim
{
	/// <summary>
	/// One cow's block of the herd file (layout at the top of Overhead.cs).
	/// </summary>
	public class CowRecord
	{
		public Overhead overhead;
		public string id;
		public int intId;
		/// <summary>The cow's block: items, test days, weekly weights, events.</summary>
		public byte[] Bytes;
		Events events;

		public CowRecord(Overhead overhead, byte[] bytes)
		{
			this.overhead = overhead;
			Bytes = bytes;
			intId = (int)getRawUint(bytes, 0);
			id = intId.ToString();
		}

		public static int getRawUshort(byte[] b, int off)
		{
			return b[off] | (b[off + 1] << 8);
		}

		static uint getRawUint(byte[] b, int off)
		{
			return (uint)(getRawUshort(b, off) | (getRawUshort(b, off + 2) << 16));
		}

		/// <summary>
		/// The item's value as a number (a date as its day number); 0 for item 0 or a text that is no number.
		/// </summary>
		public int getItemAsNumber(int item)
		{
			if (item <= 0 || item > overhead.itemDefs.Length) return 0;
			ItemDef def = overhead.itemDefs[item - 1];
			switch (def.iType)
			{
				case 0: return Bytes[def.offset];
				case 1: case 3: case 41: return getRawUshort(Bytes, def.offset);
				case 2: return (int)getRawUint(Bytes, def.offset);
				default:
					int n;
					Int32.TryParse(getItemAsString(item), out n);
					return n;
			}
		}

		/// <summary>
		/// The item as shown: a number, a date ("" for none) or the text; "" for item 0.
		/// </summary>
		public string getItemAsString(int item)
		{
			if (item <= 0 || item > overhead.itemDefs.Length) return "";
			ItemDef def = overhead.itemDefs[item - 1];
			switch (def.iType)
			{
				case 0: case 1: case 2: return getItemAsNumber(item).ToString();
				case 3: case 41:
					int days = getItemAsNumber(item);
					return days == 0 ? "" : Overhead.asDC305DateDisplayString(Overhead.dateForDays(days));
				default:
					return Overhead.encoding.GetString(Bytes, def.offset, def.length).TrimEnd(' ', '\0');
			}
		}

		/// <summary>
		/// Records are read whole from the herd file, so there is nothing more to read.
		/// </summary>
		public void load()
		{
		}

		/// <summary>
		/// The cow's events, read from her block on first use.
		/// </summary>
		public Events getLazyEvents()
		{
			if (events == null) events = new Events(this);
			return events;
		}
	}
}
