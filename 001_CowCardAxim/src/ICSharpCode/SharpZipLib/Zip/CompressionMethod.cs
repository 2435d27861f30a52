namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Determines compression Method used to compress an Entry in the ZipFile
	/// </summary>
	public enum CompressionMethod
	{
		/// <summary>
		/// A direct copy of the file contents is held in the ZipFile
		/// </summary>
		Stored			= 0,
		/// <summary>
		/// Compressed using the Deflate algorithm
		/// </summary>
		Deflated		= 8
	}
}
