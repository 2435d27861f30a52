/*
 * Exception type for zip errors, with or without a message.
 */
using System;

namespace ICSharpCode.SharpZipLib
{
	public class ZipException : Exception
	{
		public ZipException() {
		}

		public ZipException(string msg) : base(msg) {
		}
	}
}
