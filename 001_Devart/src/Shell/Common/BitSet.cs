using System;

namespace Devart.Shell.Common
{
    /// <summary>
    /// A set of flag bits compared by value; one set contains another when it has all of its bits.
    /// </summary>
    public class BitSet
    {
        private readonly ulong bits;

        public BitSet(ulong bits)
        {
            this.bits = bits;
        }

        public ulong Bits
        {
            get { return bits; }
        }

        public bool Contains(BitSet other)
        {
            return !ReferenceEquals(other, null) && other.bits != 0 && (bits & other.bits) == other.bits;
        }

        public override bool Equals(object obj)
        {
            BitSet other = obj as BitSet;
            return !ReferenceEquals(other, null) && other.bits == bits;
        }

        public override int GetHashCode()
        {
            return bits.GetHashCode();
        }

        public static bool operator ==(BitSet a, BitSet b)
        {
            if (ReferenceEquals(a, null))
                return ReferenceEquals(b, null);
            return a.Equals(b);
        }

        public static bool operator !=(BitSet a, BitSet b)
        {
            return !(a == b);
        }
    }
}
