using System;

namespace CowCardAxim
{
	//common code that doesnt need a UI so it can be shared between desktop and mobile version
	public class CowEventHelper
	{
		/// <summary>
		/// Returns true when any protocol mapped to the event allows the cow's lactation number. It
		/// returns false when no protocol is mapped, none matches, or a null is met on the way.
		/// </summary>
		public static bool CowEventForLactationRequiresProtocol(CowRecord cowRecord, int selectedEvt) {

			try { 
			
				System.Collections.ArrayList protocolsForEvent = Services.herd.overhead.protocolMap.getProtocolsForEvent(selectedEvt);				

				if ((protocolsForEvent == null) || (protocolsForEvent.Count == 0)) {
					return false;
				}

				int lact = cowRecord.getItemAsNumber(Overhead.NLACT); 

				for (int x = 0; x < protocolsForEvent.Count; x++) {
					Protocols.Protocol p = (Protocols.Protocol)protocolsForEvent[x];
					if (p.AllowedForLactation(lact)) {
						return true; 
					}
				}
			}
			catch (NullReferenceException) {}

			return false; 

		}

	}
}
