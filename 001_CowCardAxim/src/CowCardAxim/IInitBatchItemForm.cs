using System;
using System.Windows.Forms;

namespace CowCardAxim
{
	/// <summary>
	/// The value keypads (InitBatchItemForm, InitNumberForm) as a batch item prompt sees them.
	/// </summary>
	public interface IInitBatchItemForm
	{
		DialogResult ShowDialog();
		string getText();
		bool isValid(int itemType, string text);
	}
}
