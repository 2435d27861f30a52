/*
 * A set of diagnostic checks, each with a testIt method that returns a translated True/False
 * string, sometimes with extra detail. The network checks share static state on TestNetworkForm.
 * HasIPTest sets the hasIP, hasUSB and hasWireless flags. HasRouterIp rebuilds the adapters table
 * that maps each adapter's IP to its gateway, and SeesRouter reads it, so HasRouterIp must run
 * first. The server checks target TestNetworkForm.serverAddress by ping or XML-RPC, and the
 * license checks read License.getLicense; exceptions in these checks are caught and reported as a
 * failure string.
 */
namespace PocketTester
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using CowCardAxim;
	using com.dranovex.lockbox;
	using System.Net;
	using System.Net.Sockets;

	
	/// <summary>
	/// Resolves the local host name and returns the last address in the list, or translated False.
	/// The flags are only ever set to true here, never cleared, so they accumulate across runs.
	/// </summary>
	public class HasIPTest : TestRoutine
	{
		public string testIt()
		{
			 
			try
			{
				string strHostName ;
				IPHostEntry ipEntry;
				IPAddress[] iPAddressList;
				string strIPAddr;
				int i;
				Label l;
				strIPAddr = null;
				try
				{
				    strHostName = Dns.GetHostName();
					// Now get the IP addresses of this host
				    ipEntry=Dns.Resolve(strHostName);
				    iPAddressList=ipEntry.AddressList;
					if(iPAddressList.Length > 0)
						TestNetworkForm.hasIP = true;
					for(i=0;i < iPAddressList.Length;i++)
					{
					    strIPAddr = iPAddressList[i].ToString();
						// Each address is classified as USB or wireless, so a host with both kinds
						// of address sets both flags.
						if(NativeMethods.isUSBClient(strIPAddr))
							TestNetworkForm.hasUSB = true;
						else
							TestNetworkForm.hasWireless=true;
					}
					// strIPAddr stays null only when the address list is empty, which selects the
					// False result.
					if(strIPAddr != null)
					   return strIPAddr;
					else
					   return Translator.XL2("False");
				}
				catch(Exception)
				{
					return Translator.XL2("False");
				}
			}
			catch(Exception)
			{
				return Translator.XL2("False");
			}
		}
	}


	/// <summary>
	/// Returns True only if at least one adapter entry was recorded in the freshly created adapters
	/// table.
	/// </summary>
	public class HasRouterIp  : TestRoutine
	{
		public string testIt()
		{
			int array_len;
			int rtn;
			IntPtr buf = IntPtr.Zero;
			IP_ADAPTER_INFO pAdapterInfo;
			IP_ADDR_STRING pAddrStr;

			try
			{
				TestNetworkForm.adapters = new Hashtable();
				array_len = 0;
				// The first call passes a null buffer only to learn the required size in
				// array_len; the second call fills the buffer allocated to that size, and rtn of 0
				// means success.
				rtn = NativeMethods.GetAdaptersInfo(IntPtr.Zero, ref array_len);
				buf = NativeMethods.LocalAlloc(NativeMethods.GPTR, array_len);
				rtn = NativeMethods.GetAdaptersInfo(buf, ref array_len);
				if(rtn == 0)
				{
					pAdapterInfo =new IP_ADAPTER_INFO(buf,0);
					while(pAdapterInfo!=null)
					{
						pAddrStr = pAdapterInfo.IpAddressList;
						// Hashtable.Add throws on a duplicate key, so two adapters reporting the
						// same current IP end in the catch and return False, with earlier entries
						// kept.
						TestNetworkForm.adapters.Add(pAdapterInfo.CurrentIpAddress.IpAddress.String,
							pAdapterInfo.GatewayList.IpAddress.String);
						pAdapterInfo = pAdapterInfo.Next;
					}
				}
				   if(TestNetworkForm.adapters.Count > 0)
					   return Translator.XL2("True");
					else
						return Translator.XL2("False");

			}
			catch(Exception)
			{
				return Translator.XL2("False");
			}
			finally
			{
				// Runs even after an exception; buf is still IntPtr.Zero if the allocation was
				// never reached.
				NativeMethods.LocalFree(buf);
			}

		}

	}

	/// <summary>
	/// Pings each gateway recorded by HasRouterIp and returns True at the first reply. An empty
	/// table gives False, and a null table throws into the catch, also giving False.
	/// </summary>
	public class SeesRouter  : TestRoutine
	{
		public string testIt()
		{

			try
			{
				IDictionaryEnumerator iter;
				iter=TestNetworkForm.adapters.GetEnumerator();
				while(iter.MoveNext())
				{
					string s = iter.Value.ToString();
					if(NativeMethods.ping(s))
						return Translator.XL2("True");
				}
				   return Translator.XL2("False");
			}

			catch(Exception)
			{
				return Translator.XL2("False");
			}

		}


	}

	public class SeesServer  : TestRoutine
	{
		public string testIt()
		{

			try
			{
				if(NativeMethods.ping(TestNetworkForm.serverAddress))
					return Translator.XL2("True");
				   return Translator.XL2("False");

			}

			catch(Exception)
			{
				return Translator.XL2("False");
			}

		}

	}

	/// <summary>
	/// Calls dc305.isThere on the server; any exception, including a response value that is not a
	/// bool, leaves result false.
	/// </summary>
	public class SeesDC305  : TestRoutine
	{
		public string testIt()
		{
			bool result = false;
		 
			try
			{
				Nwc.XmlRpc.XmlRpcRequest request = new Nwc.XmlRpc.XmlRpcRequest();
				request.MethodName = "dc305.isThere";
				string url = "http://" + 
					TestNetworkForm.serverAddress +
					":" + NativeMethods.serverPort() + "/" + "RPC2";
				ArrayList parameters = new ArrayList();
				Nwc.XmlRpc.XmlRpcResponse response = request.SendSilent(url, parameters);
				result = (bool)response.Value;
					
			}
			catch(Exception)
			{
			}
			if(result)
				return Translator.XL2("True");
			else
				return Translator.XL2("False");
		}
	}

	public class GetCows  : TestRoutine
	{
		public string testIt()
		{
			bool result = false;
		 
			try
			{
				Nwc.XmlRpc.XmlRpcRequest request = new Nwc.XmlRpc.XmlRpcRequest();
				request.MethodName = "dc305.getPocketTesterCows";
				string url = "http://" +
					TestNetworkForm.serverAddress +
					":" + NativeMethods.serverPort() + "/" + "RPC2";
				ArrayList parameters = new ArrayList();
				Hashtable hashParms=new System.Collections.Hashtable();
				// The request identifies the caller by a hash of the device ID plus the first
				// storage card's ID.
				hashParms["hash"]=LockBox.hash(NativeMethods.GetDeviceID());
				hashParms["sd"] = BRINENOR.StorageCard.getFirstCardID();
				parameters.Add(hashParms);
				Nwc.XmlRpc.XmlRpcResponse response = request.SendSilent(url, parameters);
				if(response==null)
					throw new System.Net.WebException();
				// Fault 99 shows a message box and still counts as success. Other faults throw,
				// and the cast at the next step throws if the value is not a Hashtable.
				if(response.IsFault)
					if(response.FaultCode==99)
					{
						string err = Translator.XL2("PTCleaner does not have any herd data loaded!\nPlease select a herd.");
						string caption =Translator.XL2("Test Network");
						MessageBox.Show(err, caption);
					}
					else
						throw new System.Exception(response.FaultString);
				else
				{
					Hashtable stage = (Hashtable)response.Value;
				}
				// Reached on success or fault 99; any other fault throws first and leaves result false.
				result = true;
					
			}
			catch(System.Exception)
			{
			}
			if(result)
				return Translator.XL2("True");
			else
				return Translator.XL2("False");
		}
	}
	/// <summary>
	/// The "Comm failed" default survives any exception. A fault sets FaultString, but an int value
	/// overrides it: bit 0 set, as in 3, gives False - refresh herd, while 2 gives True.
	/// </summary>
	public class NewestLicenseTest : TestRoutine
	{
		public string testIt()
		{
			string returnVal = Translator.XL2("Comm failed");
			try
			{
				Nwc.XmlRpc.XmlRpcRequest myReq = new Nwc.XmlRpc.XmlRpcRequest();
				myReq.MethodName = "dc305.areThereUpdates";
				string url = CowCardAxim.TestNetworkForm.getServerUrl(TestNetworkForm.serverAddress, "/RPC2");
				ArrayList params1 = new ArrayList();
				// Refreshing first makes the signature sent reflect the current license.
				License.refreshLicense();
				License license = License.getLicense();
				params1.Add(license.signature);
				params1.Add(AboutForm.getBuildDate());
				Nwc.XmlRpc.XmlRpcResponse rpcRsp = myReq.Send(url, params1);
				if(rpcRsp.IsFault)
					returnVal = rpcRsp.FaultString;
				if(rpcRsp.Value is int)
				{
					int d = (int)rpcRsp.Value;
					if((d & 1) == 1)
						returnVal = Translator.XL2("False")+" - "+Translator.XL2("refresh herd");
					else
						returnVal = Translator.XL2("True");
				}
			}
			catch(Exception)

			{
			}
			return returnVal;
		}
	}



	public class LicenseNotExpiredTest : TestRoutine
	{
		private static string stdFormat = "MMM dd yyyy";
		public string testIt()
		{
			string msg = Translator.XL2("False");
			try
			{
				License license = License.getLicense();
				// An expired license appends its expiry in "MMM dd yyyy" form with
				// invariant-culture month names.
				if(DateTime.Now < license.expireDate)
					return Translator.XL2("True");
				else
				{
					return Translator.XL2("False")+"-"+
						license.expireDate.ToString(LicenseNotExpiredTest.stdFormat,
						System.Globalization.CultureInfo.InvariantCulture);
				}
			}		   
			catch(Exception)
			{				   
			}
			return msg;
		}
	}

	
	/// <summary>
	/// Returns True when the license is bound to this storage card, otherwise False followed by the
	/// card UUID; an exception gives plain False.
	/// </summary>
	public class LicenseMatchesSDTest : TestRoutine

	{
		public string testIt()
		{
			try
			{
				License license = License.getLicense();
				if(license.sdLicensed)
					return Translator.XL2("True");

				return Translator.XL2("False")+" "+license.SdUUID;
			}
			catch(Exception)
			{				   
			}		
			return Translator.XL2("False");
		}
	}
	
	/// <summary>
	/// Same pattern as the card check, but for the device binding and AximUUID.
	/// </summary>
	public class LicenseMatchesAximTest : TestRoutine
	{
		public string testIt()
		{
			try
			{
				License license = License.getLicense();
				if(license.aximLicensed)
					return Translator.XL2("True");
				return Translator.XL2("False")+" "+license.AximUUID;
			}
			catch(Exception)
			{
			}
			return Translator.XL2("False");
		   
		}
	}
}
