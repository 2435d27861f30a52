namespace OpenNETCF.Win32
{
	/// <summary>
	/// Root Keys for RegistryKeys
	/// </summary>
	internal enum RootKeys : uint
	{
		/// <summary>
		/// These are the predefined Win32 HKEY handle values, and they are passed as the root
		/// handle, not as indexes.
		/// </summary>
		ClassesRoot = 0x80000000,
		CurrentUser = 0x80000001,
		LocalMachine = 0x80000002,
		Users = 0x80000003 
	}
}
