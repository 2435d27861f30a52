using System;

namespace CowCardAxim
{
	/// <summary>
	/// A cow of a command list: its id, the values of the list's items, and once she is done
	/// with an event, that event as state (shown in the query columns).
	/// </summary>
	public class ListCow
	{
		public object ID;
		public object[] items;
		public object state;
		private bool done = false;

		public ListCow(object id, object[] items, int nQueryItems)
		{
			this.ID = id;
			this.items = items;
		}

		public bool Done
		{
			get{return done;}
		}

		public void markAsDone(bool done)
		{
			this.done = done;
		}

		/// <summary>
		/// Marks the cow done with what was done, e.g. {eventCode, remark}.
		/// </summary>
		public void markAsDone(object state)
		{
			this.state = state;
			this.done = true;
		}

		public override string ToString()
		{
			return ID.ToString();
		}
	}
}
