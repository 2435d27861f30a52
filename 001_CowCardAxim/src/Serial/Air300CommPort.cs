using System;

//Notes:
//1.  This library requires registry entries as documented in AIR300_serialdata.pdf

namespace Serial
{
    /// <summary>
    /// Summary description for CommPort.
    /// </summary>
    public class Air300CommPort : RFIDCommPort
    {
        private string id = null;
        private long lastTicks = DateTime.Now.Ticks;
        private Agrident.RFIDReader myReader = new Agrident.RFIDReader(
            Agrident.RFIDReader.ReaderModelId.AIR300,
            Agrident.RFIDReader.ConnectionTypes.Serial);

		public Air300CommPort (int eidBufferDepth)
            : base("COM1:", eidBufferDepth)
		{            
		}//END constructor

		public override bool Open()
        {
            //Check for / create the registry entries expected by this library
            int rc = myReader.REG_check_registry_entries_AIR300();
            // A nonzero result means the expected registry entries are missing, so they are
            // created before the port is opened.
            if (rc != 0)
            {
                myReader.REG_create_registry_entries_AIR300();
            }//END if

            //use the managed code to read the tag data
            myReader.TagdataReceived -= new Agrident.RFIDReader.TagdataReceivedEventHandler(myTagdataReceivedHandler);
            myReader.TagdataReceived += new Agrident.RFIDReader.TagdataReceivedEventHandler(myTagdataReceivedHandler);
            myReader.PortOpen = true;
            
            //Tell upstream methods that a new COM has been opened
            callComOpened();
            // This reports the reader's actual state after the request. callComOpened has already
            // run either way.
            return myReader.PortOpen;
		}//END boolean Open
		
		public override bool Close()
		{
            myReader.PortOpen = false;
            
            //Tell upstream methods that a COM has been closed
            callComClosed();
			return true;
		}//END Close

        private string getId()
        {
            return id;
        }//

        public override long getEid()
        {
            string tagStr = id;
            long tagInt = -1;

            try
            {
                // The result stays -1 when no tag has been read yet or the tag number is not
                // numeric.
                tagInt = Int64.Parse(tagStr);
            }
            catch (Exception) 
            { 
            }

            return tagInt;
        }

		private void myTagdataReceivedHandler(Agrident.RFIDReader.TAGINFOPTYPE tagdata)
        {
            //with the serial port open, spurious read events sometimes occur
            if ( !myReader.PortOpen )
            {
                return;
            }
            
            bool isRecent = false;

            //assign the tag id
            id = tagdata.TagNumberString;

            //determine if the EID is recently read
            long eventTicks = DateTime.Now.Ticks;
            if (isRecentEID(id))
            {
                isRecent = true;
            }//END if
            
			//void callback with received data;
			if (!isRecent && !id.Equals(""))
			{
                logRecentEID(id);
				callDataReceived();
			}//END if			
        }//END myTagdataReceivedHandler
	}//END class CommPort	
}//END namespace Serial
