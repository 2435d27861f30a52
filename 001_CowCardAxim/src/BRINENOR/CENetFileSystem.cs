/*
 * Option enums for opening files: access rights, share modes, create dispositions and file flags.
 * FileAccess and FileFlags are backed by uint so values with the top bit set, such as 0x80000000,
 * fit, and that makes them non-CLS-compliant.
 */
using System;

namespace BRINENOR
{
	[Flags]
	[CLSCompliant(false)]
	public enum FileAccess : uint
	{
		Read        =  0x80000000,
		Write       =  0x40000000,
		Execute     =  0x20000000,
		All         =  0x10000000
	}

	public enum FileAccessEx
	{
		Read = 0x00000001,
		Write = 0x00000002,
		/// <summary>
		/// Combines the Read and Write bits: 1 | 2 gives 3.
		/// </summary>
		ReadWrite = Read | Write
	}

	public enum FileShare 
	{
		None      =  0x00000000,
		Read      =  0x00000001,
		Write     =  0x00000002,
		ReadWrite =  0x00000003,
		Delete    =  0x00000004
	}

	public enum FileCreateDisposition 
	{
		CreateNew        =  1,
		CreateAlways     =  2,
		OpenExisting     =  3,
		OpenAlways       =  4,
		TruncateExisting =  5,
		OpenForLoader    =  6
	}

	[CLSCompliant(false)]
	public enum FileFlags : uint
	{
		WriteThrough     =  0x80000000,
		Overlapped       =  0x40000000,
		RandomAccess     =  0x10000000,
		SequentialScan   =  0x08000000,
		DeleteOnClose    =  0x04000000
	}
}
