/*
 * Wraps a cow identifier with an RFID flag so that queued cows compare and hash by identifier
 * alone.
 */
using System;

namespace CowCardAxim
{
    class QueuedCow
    {
        public Object id;
        public bool RFIDFlag;

        public QueuedCow(Object id, bool RFIDFlag)
        {
            this.id = id;
            this.RFIDFlag = RFIDFlag;
        }

        public override string ToString()
        {
            return id.ToString();
        }

        /// <summary>
        /// Equality ignores RFIDFlag; a non-QueuedCow argument is compared directly with id, and a
        /// null argument throws at GetType.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj.GetType().Equals(typeof(QueuedCow)))
            {
                QueuedCow qc = (QueuedCow)obj;
                return qc.id.Equals(id);
            }
            return id.Equals(obj);
        }


        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
   }
}
