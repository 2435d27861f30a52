using System;

namespace CowCardAxim
{
	/// <summary>
	/// One row of PickCowForm: the cow id and the text shown for it.
	/// </summary>
	public class PickCow
	{
		public string id;
		private string text;

		public PickCow(string id, string text)
		{
			this.id = id;
			this.text = text;
		}

		public override string ToString()
		{
			return text;
		}
	}
}
