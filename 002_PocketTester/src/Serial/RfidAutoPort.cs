using System;
using System.IO;
using Franson.BlueTools;
using Nwc.XmlRpc;

namespace Serial
{
	/// <summary>
	/// A Bluetooth scanner. The scanner is chosen once through SetupBlueToothForm and remembered
	/// in bluetooth.txt beside the program (Reset RFID deletes it); later opens reconnect to it,
	/// and the form comes back (with Retry) only when that fails.
	/// </summary>
	public class RfidAutoPort : RFIDPort
	{
		public class Scanner
		{
			public string address;
			public string deviceName;
		}

		private Stream stream = null;

		public override bool Open()
		{
			Scanner scanner = new Scanner();
			try
			{
				ObjectSerializer.xmlDeserializePublicFields(scanner, "bluetooth.txt", null);
			}
			catch (Exception) { }

			while (stream == null)
			{
				if (scanner.address != null)
				{
					try
					{
						stream = connect(scanner.address);
						break;
					}
					catch (Exception) { }
				}
				SetupBlueToothForm form = new SetupBlueToothForm();
				if (scanner.address != null)
				{
					form.setLastDevice(scanner.deviceName);
					form.setAddress(scanner.address);
				}
				form.ShowDialog();
				bool cancelled = form.getCancelledFlag();
				scanner.address = form.getAddress();
				scanner.deviceName = form.getDeviceName();
				form.Dispose();
				if (cancelled || scanner.address == null)
				{
					callComClosed();
					return false;
				}
				ObjectSerializer.xmlSerializePublicFields(scanner, "bluetooth.txt");
			}
			startReading(stream);
			callComOpened();
			return true;
		}

		/// <summary>
		/// Finds the RFCOMM service with this address and opens its stream.
		/// </summary>
		private Stream connect(string address)
		{
			Network network = Manager.GetManager().Networks[0];
			foreach (RemoteDevice device in network.DiscoverDevices())
				foreach (Service s in device.DiscoverServices(ServiceType.RFCOMM))
					if (s is RemoteService && ((RemoteService) s).Address.ToString().Equals(address))
						return ((RemoteService) s).Stream;
			throw new BlueToolsException("Scanner " + address + " not found");
		}

		public override bool Close()
		{
			if (stream == null) return false;
			stopReading();
			try
			{
				stream.Close();
			}
			finally
			{
				stream = null;
				callComClosed();
			}
			return true;
		}
	}
}
