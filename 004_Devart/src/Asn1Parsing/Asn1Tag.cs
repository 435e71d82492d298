namespace Asn1Parsing
{
    sealed partial class Asn1Node
    {
        /// <summary>
        /// DER tags an Asn1Node accepts (the tag byte as read).
        /// </summary>
        public enum Asn1Tag : byte
        {
            Integer = 0x02,
            BitString = 0x03,
            OctetString = 0x04,
            Null = 0x05,
            ObjectIdentifier = 0x06,
            Sequence = 0x30,
        }
    }
}
