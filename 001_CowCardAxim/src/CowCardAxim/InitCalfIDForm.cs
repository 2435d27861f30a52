using System;

namespace CowCardAxim
{
	/// <summary>
	/// Keypad for a calf's id. getId returns "ID", the empty caption CalfForm tests for, when no
	/// valid id was entered.
	/// </summary>
	public class InitCalfIDForm : InitNumberForm
	{
		private Overhead overhead;

		public InitCalfIDForm()
		{
			setLabel(Translation.Translator.XL2("Enter Calf ID"));
		}

		public void setOverhead(Overhead overhead)
		{
			this.overhead = overhead;
		}

		public string getId()
		{
			string id = getText().Trim();
			if (id.Equals("") || !overhead.isValidId(id))
			{
				return "ID";
			}
			return overhead.expandDotID(id);
		}
	}
}
