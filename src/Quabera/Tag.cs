/*
 * Base of the transponder classes, holding the UID and the inventory values reported with it.
 * Tag.Create picks the subclass for a TagType.
 */
namespace Quabera
{
    /// <summary>
    /// A transponder found by an inventory; its UID addresses it in the commands of its protocol.
    /// </summary>
    public abstract class Tag
    {
        /// <summary>
        /// Protected so that the protocol subclasses can send their commands through the reader and
        /// address the tag by its UID.
        /// </summary>
        protected Reader _reader;
        protected Uid _uid;

        protected Tag(Uid uid, TagType type, Reader reader, ushort counter, MuxStep mux, short strength, byte sfr)
        {
            _uid = uid;
            _reader = reader;
            Type = type;
            Counter = counter;
            Mux = mux;
            Strength = strength;
            Sfr = sfr;
        }

        public Uid Uid { get { return _uid; } }
        public TagType Type { get; private set; }
        public ushort Counter { get; private set; }
        public MuxStep Mux { get; private set; }
        public short Strength { get; private set; }
        public byte Sfr { get; private set; }

        /// <summary>
        /// Creates the tag class of the given type; null for a type that has none.
        /// </summary>
        public static Tag Create(Uid uid, TagType type, Reader reader, ushort counter, MuxStep mux, short strength, byte sfr)
        {
            // Each listed type maps to its own subclass, and all subclasses get the same inventory
            // values.
            switch (type)
            {
                case TagType.Gen2: return new Gen2Tag(uid, reader, counter, mux, strength, sfr);
                case TagType.ICode: return new ICodeTag(uid, reader, counter, mux, strength, sfr);
                case TagType.Iso15693: return new Iso15693Tag(uid, reader, counter, mux, strength, sfr);
                case TagType.Mode3: return new Mode3Tag(uid, reader, counter, mux, strength, sfr);
                case TagType.Hitag1: return new Hitag1Tag(uid, reader, counter, mux, strength, sfr);
                case TagType.Titan: return new TitanTag(uid, reader, counter, mux, strength, sfr);
                case TagType.Unique: return new UniqueTag(uid, reader, counter, mux, strength, sfr);
                // Any other type, including combined flag values, gives null, so callers must
                // check before using the result.
                default: return null;
            }
        }

        public override string ToString()
        {
            return _uid.ToString();
        }
    }

    public static class TagTypeMethods
    {
        /// <summary>
        /// The display text is the enum member's name.
        /// </summary>
        public static string GetDisplayString(TagType tagType)
        {
            return tagType.ToString();
        }
    }
}
