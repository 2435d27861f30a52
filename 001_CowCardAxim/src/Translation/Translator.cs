using System.Windows.Forms;

namespace Translation
{
	/// <summary>
	/// UI text translation. No translation table ships, so every text stays as written.
	/// </summary>
	public static class Translator
	{
		public static string XL2(this string s)
		{
			return s;
		}
	}

	public class MsgBox
	{
		public static DialogResult Show(string text, string caption)
		{
			return MessageBox.Show(text, caption);
		}
	}
}
