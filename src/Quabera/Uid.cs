using System;

namespace Quabera
{
    /// <summary>
    /// A transponder UID as the hex text the reader sends and expects; two UIDs are equal when
    /// their hex text is, whatever its case.
    /// </summary>
    public class Uid
    {
        private readonly string _hex;

        public Uid(string hex)
        {
            _hex = hex;
        }

        public override string ToString()
        {
            return _hex;
        }

        public override bool Equals(object obj)
        {
            Uid other = obj as Uid;
            return other != null && string.Equals(other._hex, _hex, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return _hex.ToUpperInvariant().GetHashCode();
        }
    }
}
