/*
 * Reads fixed-size protocol records from a raw byte table held by Overhead and exposes them as a
 * hashtable keyed by record index. The constructor uses the 64-byte table when it is present and
 * otherwise the 32-byte table. It wraps each slot after slot 0 in a Protocol, which decodes its
 * fields from the shared byte array only when they are read, at offsets that depend on the record
 * size. Slots with an empty description or the skip bit set are left out. getProtocolsForEvent
 * filters the kept records by event code and sorts them by their Order byte.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Text;
using CowCardAxim;

public class Protocols : Hashtable
{

    /// <summary>
    /// Sorts Protocol objects in ascending Order. A null or a non-Protocol value compares equal to
    /// anything, so the sort leaves it wherever it lands.
    /// </summary>
    public class OrderComparer : IComparer
    {
        public int Compare(object first,
        object second)
        {
            if (first == null)
                return 0;
            if (second == null)
                return 0;
            if (!(first is Protocol))
                return 0;
            if (!(second is Protocol))
                return 0;
            if (((Protocol)first).Order == ((Protocol)second).Order)
                return 0;
            if (((Protocol)first).Order > ((Protocol)second).Order)
                return 1;
            return -1;

        }
    }
    public class Protocol
    {
        private Protocols protocols;
        public int position;
        private int size;
        /// <summary>
        /// Upper bound on the description text, whatever the length prefix says.
        /// </summary>
        private int descriptionLength = 13;

        public Protocol(Protocols protocols, int position, int size)
        {

            this.protocols = protocols;
            this.position = position;
            this.size = size;
        }
        public override string ToString()
        {
            return Description;
        }
        #region Properties

        /// <summary>
        /// The slot index, which is also the key the record is stored under in Protocols.
        /// </summary>
        public int ID
        {
            get
            {
                return position;
            }
        }

        public string Description
        {
            get
            {
                // The first byte at this offset is a length prefix and the text follows it.
                // Example: size 32 and position 3 give start 96+16=112, so the length is read at
                // 112 and the text starts at 113, cut to 13 bytes.
                int start = position * size + (size == 64 ? 18 : 16);
                int length = protocols.protocolTable[start];
                if (length == 0) return "";
                if (length > descriptionLength) length = descriptionLength;
                return Overhead.encoding.GetString(protocols.protocolTable, start + 1, length);
            }
        }

        public string Remark
        {
            get
            {
                // In 32-byte records the remark is the 8 bytes at offset 8, trimmed. In 64-byte
                // records it is the 8 bytes at offset 10 joined with the 8 bytes 20 bytes further
                // on, then trimmed. Example: position 2 of size 64 reads bytes 138 to 145 and 166
                // to 173.
                int start = position * size + (size == 64 ? 10 : 8);
                int length = 8;
                String result = Overhead.encoding.GetString(protocols.protocolTable, start, length);
                if (size == 32) return result.Trim();
                int start2 = start + length + 20;
                String result2 = Overhead.encoding.GetString(protocols.protocolTable, start2, length);
                return (result + result2).Trim();

            }
        }
        public int EventCode
        {
            get
            {
                int start = position * size;
                // In 32-byte records the event code is a single byte. In 64-byte records it is a
                // two-byte value at the record start.
                if (size == 32) return protocols.protocolTable[start];
                return CowRecord.getRawUshort(protocols.protocolTable, start);
            }
        }
        public int Pen
        {
            get
            {
                // Pen follows the event code, so it sits at offset 1 as one byte or at offset 2 as
                // two bytes.
                int start = position * size + (size == 64 ? 2 : 1);
                if (size == 32) return protocols.protocolTable[start];
                return CowRecord.getRawUshort(protocols.protocolTable, start);
            }
        }
        public byte Milk
        {
            get
            {
                int start = position * size + (size == 64 ? 4 : 2);
                return protocols.protocolTable[start];
            }
        }
        public byte Meat
        {
            get
            {
                int start = position * size + (size == 64 ? 5 : 3);
                return protocols.protocolTable[start];
            }
        }
        public byte Days
        {
            get
            {
                int start = position * size + (size == 64 ? 6 : 4);
                return protocols.protocolTable[start];
            }
        }
        public byte Cost
        {
            get
            {
                int start = position * size + (size == 64 ? 7 : 5);
                return protocols.protocolTable[start];
            }
        }

        public bool Prompt
        {
            get
            {
                // One flags byte at offset 6 (or 8 for 64-byte records) holds three bits: 1 for
                // Prompt, 2 for AdultsOnly and 4 for HeifersOnly.
                int start = position * size + (size == 64 ? 8 : 6);
                byte mask = 1;
                return (protocols.protocolTable[start] & mask) != 0;
            }
        }

        public bool AdultsOnly
        {
            get
            {
                int start = position * size + (size == 64 ? 8 : 6);
                byte mask = 2;
                return (protocols.protocolTable[start] & mask) != 0;
            }
        }

        public bool HeifersOnly
        {
            get
            {
                int start = position * size + (size == 64 ? 8 : 6);
                byte mask = 4;
                return (protocols.protocolTable[start] & mask) != 0;
            }
        }
        public bool Skip
        {
            get
            {
                // Skip is bit 1 of the byte after the flags byte. The constructor drops any record
                // where this bit is set.
                int start = position * size + (size == 64 ? 9 : 7);
                byte mask = 1;
                return (protocols.protocolTable[start] & mask) != 0;
            }
        }
        public int Order
        {
            get
            {
                int start = position * size + (size == 64 ? 32 : 30);
                // A single byte read as 0 to 255, used only for sorting.
                return (protocols.protocolTable[start] &0xff);
            }
        }
        public bool AllowedForLactation(int lactationNumber)
        {
            // Lactation 0 is blocked only by AdultsOnly, and any other number is blocked only by
            // HeifersOnly.
            if (lactationNumber == 0) return !AdultsOnly;
            return !HeifersOnly;
        }

        #endregion
    }


    public class ProtocolDetails :Hashtable
    {
        /// <summary>
        /// Scans every value. It returns an empty list when nothing matches, and the order follows
        /// hashtable enumeration.
        /// </summary>
        public ArrayList GetDetailsForProtocolDay(int protocolId, int day)
        {
            ArrayList result = new ArrayList();
            foreach (ProtocolDetail detail in Values)
            {
                if (detail.protocolId == protocolId && detail.day == day)
                    result.Add(detail);
            }
            return result;
        }
    }
    public class ProtocolDetail
    {
        public int id;
        public int protocolId;
        public string detail;
        public int day;
        public ProtocolDetail(int id)
        {
            this.id = id;
        }
    }
    #region Variables

    internal byte[] protocolTable;
    internal Overhead overhead;
    internal int size = 32;
    internal int remLength = 8;
    #endregion

    #region Constructors
    public Protocols(Overhead overhead)
    {

        this.overhead = overhead;
        protocolTable = overhead.protocolTable;
        size = 32;
        // The 64-byte table wins when both tables are set.
        if (overhead.protocolTable64 != null)
        {
            protocolTable = overhead.protocolTable64;
            size = 64;
        }
        if (protocolTable != null)
        {
            // A trailing partial record is ignored. Example: 320 bytes / 32 gives 10 slots, and
            // the loop reads slots 1 to 9, never slot 0.
            int total = protocolTable.Length / size;

            for (int i = 1; i < total; i++)
            {
                // Any exception while decoding a slot drops only that slot, and the loop
                // continues.
                try
                {
                    Protocol protocol = new Protocol(this, i, size);
                    if (!protocol.Description.Equals("") && !protocol.Skip)
                    {
                        this[protocol.position] = protocol;
                    }

                }
                catch (Exception) { }
            }
        }
    }

    public ArrayList getProtocolsForEvent(int eventCode)
    {
        ArrayList result = new ArrayList();
        IDictionaryEnumerator enumerator = GetEnumerator();

        while (enumerator.MoveNext())
        {
            Protocol protocol = (Protocol)enumerator.Value;
            if (protocol.EventCode == eventCode)
                result.Add(protocol);
        }
        // ArrayList.Sort is not stable, so protocols with equal Order have no fixed relative
        // order.
        result.Sort(new OrderComparer());
        return result;
    }
    #endregion
    /// <summary>
    /// Return a verbose description of object
    /// </summary>
    public virtual string toString()
    {
        // The count is the number of records kept after filtering, not the number of slots in the
        // table.
        return "Protocols(" + this.Count + ")";
    }
}
