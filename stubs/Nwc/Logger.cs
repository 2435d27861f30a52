// Stands in for the Nwc XML-RPC client library (Nwc.XmlRpc.Logger), which is not available here.
namespace Nwc.XmlRpc
{
	/// <summary>Where the library reports what it does. Delegate is a field (callers both add
	/// to it and call it) and is never null.</summary>
	public class Logger
	{
		public delegate void LoggerDelegate(string message, LogLevel level);

		public static LoggerDelegate Delegate = new LoggerDelegate(Ignore);

		public static void WriteEntry(string message, LogLevel level)
		{
			Delegate(message, level);
		}

		private static void Ignore(string message, LogLevel level) { }
	}
}
