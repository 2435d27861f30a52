using System;
using System.Collections;

namespace CowCardAxim
{
	/// <summary>
	/// A cow's events, oldest first, from the event area of her block (layout at the top of Overhead.cs).
	/// </summary>
	public class Events : ArrayList
	{
		public const int LOC = 1024, SIZE = 16, REMARK = 12;

		public class Event
		{
			public int days;	// day number of the event
			public int code;	// event code (index into Overhead.eventDescriptionList)
			public string remark;

			public string DisplayDate
			{
				get { return Overhead.asDC305DateDisplayString(Overhead.dateForDays(days)); }
			}

			/// <summary>
			/// "date   days ago", under PrevForm's "Date   Days Ago" header.
			/// </summary>
			public string DateDaysAgo
			{
				get { return DisplayDate + "   " + (Overhead.Today - days); }
			}

			public override string ToString()
			{
				return DateDaysAgo;
			}
		}

		public Events(CowRecord cow)
		{
			byte[] b = cow.Bytes;
			for (int at = LOC; at + SIZE <= b.Length; at += SIZE)
			{
				Event e = new Event();
				e.days = CowRecord.getRawUshort(b, at);
				if (e.days == 0) break;
				e.code = CowRecord.getRawUshort(b, at + 2);
				e.remark = Overhead.encoding.GetString(b, at + 4, REMARK).TrimEnd(' ', '\0');
				Add(e);
			}
		}

		/// <summary>
		/// The events with that code, newest first.
		/// </summary>
		public ArrayList asListLike(int eventCode)
		{
			ArrayList result = new ArrayList();
			foreach (Event e in this)
			{
				if (e.code == eventCode) result.Insert(0, e);
			}
			return result;
		}
	}
}
