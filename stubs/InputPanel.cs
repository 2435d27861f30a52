// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the Windows CE soft keyboard (part of the
// .NET Compact Framework, not available on the desktop). It only keeps the Enabled flag.
namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		public InputPanel() { }

		public bool Enabled;
	}
}
