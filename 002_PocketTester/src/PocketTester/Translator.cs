namespace PocketTester
{
	/// <summary>
	/// PocketTester's name for Translation.Translator.
	/// </summary>
	public class Translator
	{
		public static string XL2(string s)
		{
			return Translation.Translator.XL2(s);
		}
	}
}
