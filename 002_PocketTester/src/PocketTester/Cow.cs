/*
 * Holds one animal record and converts it to and from a comma-separated line in the order id, pen,
 * lactation, dry, colon-separated EIDs, last weight, flag. The string constructor and ToString use
 * the same order and the invariant culture for weight, so a written line parses back; milking is
 * not part of the line.
 */
using System;
using System.Globalization;
using System.Text;

namespace PocketTester
{
	public class Cow
	{
		private uint id;
		private bool dry;
		private byte lact;
		private byte pen;
		private byte milking;
		/// <summary>
		/// The first entry is the primary EID; setEIDs always leaves at least one element.
		/// </summary>
		private long[] EIDs;
		private double lastWeight;
		private byte flag;

		public byte Pen
		{
			get
			{
				return pen;
			}
			set
			{
				pen = value;
			}
		}

		public byte Lact
		{
			get
			{
				return lact;
			}
			set
			{
				lact = value;
			}
		}

		public uint Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public bool Dry
		{
			get
			{
				return dry;
			}
			set
			{
				dry = value;
			}
		}

		public byte Milking
		{
			get
			{
				return milking;
			}
			set
			{
				milking = value;
			}
		}

		public double LastWeight
		{
			get
			{
				return lastWeight;
			}
			set
			{
				lastWeight = value;
			}
		}

		/// <summary>
		/// Any nonzero flag byte counts as flagged.
		/// </summary>
		public bool Flagged
		{
			get
			{
				return flag > 0;
			}
		}

		public Cow(uint id, bool dry, byte lact, byte pen, byte milking, double lastWeight, byte flag)
		{
			this.id = id;
			this.dry = dry;
			this.lact = lact;
			this.pen = pen;
			this.milking = milking;
			this.lastWeight = lastWeight;
			this.flag = flag;
		}

		private static char[] delimiters = { ',' };
		/// <summary>
		/// Needs at least five fields; weight and flag are optional and default to 0. Example:
		/// "12,3,2,False,5:7" gives EIDs 5 and 7 and weight 0, and milking stays 0.
		/// </summary>
		public Cow(String line)
		{
			String[] bits = line.Split(delimiters);
			if(bits.Length < 5)
				throw new Exception("Can't Parse Cow data\n" + line);

			id = UInt32.Parse(bits[0]);
			pen = Byte.Parse(bits[1]);
			lact = Byte.Parse(bits[2]);
			dry = Boolean.Parse(bits[3]);
			setEIDs(bits[4]);
			if(bits.Length > 5)
				lastWeight = Double.Parse(bits[5], CultureInfo.InvariantCulture);
			else
				lastWeight = 0;
			if(bits.Length > 6)
				flag = Byte.Parse(bits[6]);
			else
				flag = 0;
		}

		/// <summary>
		/// Get the "primary" EID.  This is the EID to be used on cow names or show numbers.  Should
		/// NEVER be 0.  Use constructors to enforce that.
		/// </summary>
		public long Eid
		{
			get
			{
				if(EIDs == null || EIDs.Length == 0)
					return 0;

				return EIDs[0];
			}
		}

		/// <summary>
		/// Empty or null input stores a single 0 as the EID.
		/// </summary>
		public void setEIDs(String eids)
		{
			if(eids == null || eids.Length == 0)
			{
				EIDs = new long[1] { 0 };
			}
			else
			{
				String[] chunks = eids.Split(':');
				EIDs = new long[chunks.Length];
				for(int i = 0; i < EIDs.Length; i++)
					EIDs[i] = Int64.Parse(chunks[i]);
			}
		}

		/// <summary>
		/// Returns the internal array itself, so changes made by the caller alter this cow.
		/// </summary>
		public long[] getEIDs()
		{
			return EIDs;
		}

		private String getEIDstring()
		{
			if(EIDs == null || EIDs.Length == 0)
				return "0";

			String eidString = "";

			for(int j = 0; j < EIDs.Length; j++)
			{
				eidString += EIDs[j].ToString();
				if(j < EIDs.Length - 1)
					eidString += ":";
			}

			return eidString;
		}

		/// <summary>
		/// Ends with CRLF so records can be written back to back; Byte.Parse accepts the trailing
		/// whitespace if a line is read back with it.
		/// </summary>
		public override String ToString()
		{
			StringBuilder buf = new StringBuilder();
			buf.Append(id);
			buf.Append(',');
			buf.Append(pen);
			buf.Append(',');
			buf.Append(lact);
			buf.Append(',');
			buf.Append(dry);
			buf.Append(',');
			buf.Append(getEIDstring());
			buf.Append(',');
			buf.Append(lastWeight.ToString(CultureInfo.InvariantCulture));
			buf.Append(',');
			buf.Append(flag);
			buf.Append('\r');
			buf.Append('\n');
			return buf.ToString();
		}
	}
}
