namespace Serial
{
	/// <summary>
	/// The reader built into the Psion handheld, on its port "COM11:" (map it with COM_PORT_MAP).
	/// </summary>
	public class PsionCommPort : RFIDCommPort
	{
		public PsionCommPort() : base("COM11:")
		{
		}
	}
}
