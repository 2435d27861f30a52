using System;
using System.Data.Odbc;
using System.Runtime.InteropServices;

namespace BRINENOR
{
	/// <summary>
	/// Provides access to the Memory information on the system.
	/// </summary>
	public struct ObjectStoreInformation
	{
		/// <summary>
		/// Field order and int sizes must match the native store-information layout that coredll
		/// fills; reordering breaks marshaling.
		/// </summary>
		public int StoreSize;
		public int FreeSize;
		[DllImport("coredll",EntryPoint="GetStoreInformation",SetLastError=true)]
		extern static private int GetStoreInformationCE(out ObjectStoreInformation lpsi);

		/// <summary>
		/// This will fill out an ObjectStoreInformation object with information about the system.
		/// </summary>
		public static ObjectStoreInformation GetStoreInformation() {
			try{
				ObjectStoreInformation osinfo = new ObjectStoreInformation();
				GetStoreInformationCE(out osinfo);
				return osinfo;
			}
			catch(Exception){
				// Any failure becomes a plain Exception, and the original error is not kept.
				throw new Exception("Error retrieving ObjectStoreInformation.");
			}
		}
	}
}
