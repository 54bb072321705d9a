namespace Quabera
{
    /// <summary>
    /// A Titan tag
    /// </summary>
    public class TitanTag : Tag
    {
        /// <summary>
        /// Creates a Titan tag
        /// </summary>
        /// <param name="uid">the uid of the tag</param>
        /// <param name="reader">the reader</param>
        /// <param name="counter">the number of times this tag was read</param>
        /// <param name="mux">the multiplexer status</param>
        /// <param name="strength">the signal strength</param>
        /// <param name="sfr">special function response</param>
        public TitanTag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = new MuxStep(), short strength = 0, byte sfr = 0)
            : base(uid, TagType.Titan, reader, counter, mux, strength, sfr) { }
    }
}
