namespace Quabera
{
    /// <summary>
    /// A Hitag1 tag
    /// </summary>
    public class Hitag1Tag : Tag
    {
        /// <summary>
        /// Creates a Hitag1 tag
        /// </summary>
        /// <param name="uid">the uid of the tag</param>
        /// <param name="reader">the reader</param>
        /// <param name="counter">the number of times this tag was read</param>
        /// <param name="mux">the multiplexer status</param>
        /// <param name="strength">the signal strength</param>
        /// <param name="sfr">special function response</param>
        public Hitag1Tag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = new MuxStep(), short strength = 0, byte sfr = 0)
            : base(uid, TagType.Hitag1, reader, counter, mux, strength, sfr) { }
    }
}
