/*
 * Holds a list of Tag objects and builds them from the reader's hex inventory replies. Parse walks
 * a reply string one record at a time. For each record it reads the header fields chosen by the
 * get mode, asks GetUidLength how many hex characters the UID takes, creates the tag through
 * Tag.Create and cuts the record off the front. Contains matches tags by Uid.Equals, and Merge
 * uses it so a merged inventory holds each UID at most once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quabera
{
    public class Inventory : IEnumerable
    {
        /// <summary>
        /// Exposed directly through Tags, so Parse and callers add to this same list rather than a
        /// copy.
        /// </summary>
        private List<Tag> _tags;

        public Inventory()
        {
            _tags = new List<Tag>();
        }

        /// <summary>
        /// Gets the tags in the inventory
        /// </summary>
        public List<Tag> Tags { get { return _tags; } }

        public IEnumerator GetEnumerator()
        {
            return _tags.GetEnumerator();
        }

        /// <summary>
        /// Matching is by UID only; counter, mux step, signal strength and special function
        /// response play no part.
        /// </summary>
        public bool Contains(Tag tag)
        {
            return (Contains(tag.Uid));
        }

        public bool Contains(Uid uid)
        {
            foreach (var tag in _tags)
            {
                if (tag.Uid.Equals(uid))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tags whose UID is already present are skipped. Each added tag joins _tags at once, so a
        /// UID repeated inside the incoming inventory is also added only once, and its first
        /// occurrence wins.
        /// </summary>
        public void Merge(Inventory inventory)
        {
            foreach (Tag tag in inventory)
            {
                if (!Contains(tag))
                {
                    _tags.Add(tag);
                }
            }
        }

        /// <summary>
        /// Returns one UID string per tag in list order; an empty inventory gives an empty array.
        /// </summary>
        public string[] ToStringArray()
        {
            var result = new string[0];
            var uidStrings = new List<string>();
            foreach (var tag in _tags)
            {
                uidStrings.Add(tag.Uid.ToString());
            }

            result = uidStrings.ToArray();
            return result;
        }

        /// <summary>
        /// src must start exactly at the first record, since each mode fixes the header width
        /// before the UID. In All mode the counter takes characters 0-3, the mux step 4-7, the
        /// signal strength 8-11 and the special function byte 12-13, so the UID starts at 14.
        /// Fields the mode does not carry keep their zero defaults.
        /// </summary>
        public static Inventory Parse(Reader reader, TagType type, string src, InventoryGetMode mode = InventoryGetMode.Uid)
        {
            var result = new Inventory();
            // Each pass removes one record; for a tag type of unknown UID length the rest is one
            // record.
            while (src.Length > 0)
            {
                Tag tag;
                ushort counter = 0;
                MuxStep mux = default(MuxStep);
                short str = 0;
                byte sfr = 0x00;
                var uid = new Uid("");
                int cutoff = 0;

                int uidLength;
                switch (mode)
                {
                    case (InventoryGetMode.All):
                        counter = Util.GetUShort(src, 0);
                        mux = new MuxStep(src.Substring(4, 4));
                        str = Util.GetShort(src, 8);
                        sfr = Util.GetByte(src, 12);
                        uidLength = GetUidLength(type, src.Substring(14));
                        uid = new Uid(src.Substring(14, uidLength));
                        cutoff = 14 + uidLength;
                        break;
                    case (InventoryGetMode.AntennaPorts):
                        mux = new MuxStep(src.Substring(0, 4));
                        uidLength = GetUidLength(type, src.Substring(4));
                        uid = new Uid(src.Substring(4, uidLength));
                        cutoff = 4 + uidLength;
                        break;
                    case (InventoryGetMode.Counter):
                        counter = Util.GetUShort(src, 0);
                        uidLength = GetUidLength(type, src.Substring(4));
                        uid = new Uid(src.Substring(4, uidLength));
                        cutoff = 4 + uidLength;
                        break;
                    case (InventoryGetMode.Localization):
                        mux = new MuxStep(src.Substring(0, 4));
                        str = Util.GetShort(src, 4);
                        uidLength = GetUidLength(type, src.Substring(8));
                        uid = new Uid(src.Substring(8, uidLength));
                        cutoff = 8 + uidLength;
                        break;
                    case (InventoryGetMode.ResponseSignal):
                        str = Util.GetShort(src, 0);
                        uidLength = GetUidLength(type, src.Substring(4));
                        uid = new Uid(src.Substring(4, uidLength));
                        cutoff = 4 + uidLength;
                        break;
                    case (InventoryGetMode.SpecialFunction):
                        sfr = Util.GetByte(src, 0);
                        uidLength = GetUidLength(type, src.Substring(2));
                        uid = new Uid(src.Substring(2, uidLength));
                        cutoff = 2 + uidLength;
                        break;
                    case (InventoryGetMode.Uid):
                        // With no header the record is just the UID: a 32-character ISO15693 reply
                        // yields two tags of 16 characters each.
                        uidLength = GetUidLength(type, src.Substring(0));
                        uid = new Uid(src.Substring(0, uidLength));
                        cutoff = uidLength;
                        break;
                }
                tag = Tag.Create(uid, type, reader, counter, mux, str, sfr);
                result.Tags.Add(tag);
                src = src.Substring(cutoff);
            }
            return result;
        }

        /// <summary>
        /// Returns the UID length in hex characters, or the rest of src for types not listed here.
        /// </summary>
        private static int GetUidLength(TagType type, string src)
        {
            switch (type)
            {
                case (TagType.ICode):
                    // all ICODE tags have a constant UID of 64 bits
                    return 16; //8 byte UID in hex

                case (TagType.Iso15693):
                    // all ISO15693 tags have a constant UID of 64 bits
                    return 16; //8 byte UID in hex

                // The top five bits of the 16-bit PC word give the UID length in 16-bit words,
                // each four hex characters, and the PC adds four more. Example: PC 3000 hex shifts
                // right by 11 to 6, so the UID spans 4 + 24 = 28 characters, PC included.
                case (TagType.Mode3):
                    // variable length UID - length byte directly specifies length
                    return 4 + 4 * (Util.GetUShort(src, 0) >> 11); //variable byte UID*2 in hex + 2 byte PC

                case (TagType.Gen2):
                    // variable length UID - more flexible no of bytes per bits
                    return 4 + 4 * (Util.GetUShort(src, 0) >> 11); //variable byte UID*2 in hex + 2 byte PC

                default:
                    break;
            }
            return src.Length;
        }
    }
}
