/*
 * A common dialog that does nothing: Reset has no body and RunDialog returns false without showing
 * anything.
 */
using System.Windows.Forms;

namespace PocketTester
{
	/// <summary>
	/// Summary description for PenDialog.
	/// </summary>
	public class PenDialog : System.Windows.Forms.CommonDialog
	{
		public PenDialog()
		{}

		public override void Reset() {}

		protected override bool RunDialog(System.IntPtr hwndOwner) { return false; }
	}
}
