using System;

namespace RsaKeyLoading
{
    /// <summary>
    /// Minimal DER reader of RsaKeyReader: element headers and contents at a shared cursor.
    /// </summary>
    internal static class DerReader
    {
        /// <summary>Reads the tag and length of the element at the cursor and returns the length;
        /// the cursor moves to the element's content.</summary>
        public static long ReadHeader(byte[] der, ref long position)
        {
            if (position + 2 > der.Length)
                throw new Exception("Invalid key.");
            position++; // tag
            int first = der[position++];
            if (first < 0x80)
                return first;
            int count = first & 0x7f;
            if (count == 0 || count > 4 || position + count > der.Length)
                throw new Exception("Invalid key.");
            long length = 0;
            for (int i = 0; i < count; i++)
                length = (length << 8) | der[position++];
            return length;
        }

        /// <summary>Skips the element at the cursor (the version INTEGER).</summary>
        public static void SkipElement(byte[] der, ref long position)
        {
            long length = ReadHeader(der, ref position);
            position += length;
        }

        /// <summary>Returns the content of the element at the cursor and moves past it.</summary>
        public static byte[] ReadContent(byte[] der, ref long position)
        {
            long length = ReadHeader(der, ref position);
            if (length > der.Length - position)
                throw new Exception("Invalid key.");
            byte[] content = new byte[length];
            Buffer.BlockCopy(der, (int)position, content, 0, (int)length);
            position += length;
            return content;
        }
    }
}

namespace RsaKeyLoading
{
    /// <summary>
    /// Byte sizes and offsets of the fields of a CryptoAPI RSA private key blob (RsaKeyReader.CreateWordState).
    /// </summary>
    internal struct WordState
    {
        private uint exponentLength, modulusLength, pLength, qLength, dpLength, dqLength, inverseQLength, dLength;
        private uint total, publicTotal, headerEnd, modulusOffset, pOffset, qOffset, dpOffset, dqOffset, inverseQOffset, dOffset;

        public void SetExponentLength(uint v) { exponentLength = v; }
        public void SetModulusLength(uint v) { modulusLength = v; }
        public void SetPLength(uint v) { pLength = v; }
        public void SetQLength(uint v) { qLength = v; }
        public void SetDPLength(uint v) { dpLength = v; }
        public void SetDQLength(uint v) { dqLength = v; }
        public void SetInverseQLength(uint v) { inverseQLength = v; }
        public void SetDLength(uint v) { dLength = v; }
        public void SetTotal(uint v) { total = v; }
        public void SetPublicTotal(uint v) { publicTotal = v; }
        public void SetHeaderEnd(uint v) { headerEnd = v; }
        public void SetModulusOffset(uint v) { modulusOffset = v; }
        public void SetPOffset(uint v) { pOffset = v; }
        public void SetQOffset(uint v) { qOffset = v; }
        public void SetDPOffset(uint v) { dpOffset = v; }
        public void SetDQOffset(uint v) { dqOffset = v; }
        public void SetInverseQOffset(uint v) { inverseQOffset = v; }
        public void SetDOffset(uint v) { dOffset = v; }

        public uint GetModulusLength() { return modulusLength; }
        public uint GetPLength() { return pLength; }
        public uint GetQLength() { return qLength; }
        public uint GetDPLength() { return dpLength; }
        public uint GetDQLength() { return dqLength; }
        public uint GetInverseQLength() { return inverseQLength; }
        public uint GetDLength() { return dLength; }
        public uint GetModulusOffset() { return modulusOffset; }
        public uint GetPOffset() { return pOffset; }
        public uint GetQOffset() { return qOffset; }
        public uint GetDPOffset() { return dpOffset; }
        public uint GetDQOffset() { return dqOffset; }
        public uint GetInverseQOffset() { return inverseQOffset; }

        // the field sizes as Tcp.cs reads them
        public uint ExponentSize() { return exponentLength; }
        public uint ModulusSize() { return modulusLength; }
        public uint PSize() { return pLength; }
        public uint QSize() { return qLength; }
        public uint DPSize() { return dpLength; }
        public uint DQSize() { return dqLength; }
        public uint InverseQSize() { return inverseQLength; }
        public uint DSize() { return dLength; }
    }
}

namespace RsaKeyLoading
{
    /// <summary>
    /// Byte sizes and offsets of the fields of a CryptoAPI DSA key blob (RsaKeyReader.CreateBlockState).
    /// </summary>
    internal struct BlockState
    {
        private uint pLength, qLength, gLength, xLength, yLength, counterLength, seedLength, privateTotal, publicTotal;
        private uint pOffset, qOffset, gOffset, xOffset, privateCounterOffset, publicCounterOffset, privateSeedOffset, publicSeedOffset;

        public void SetPLength(uint v) { pLength = v; }
        public void SetQLength(uint v) { qLength = v; }
        public void SetGLength(uint v) { gLength = v; }
        public void SetXLength(uint v) { xLength = v; }
        public void SetYLength(uint v) { yLength = v; }
        public void SetCounterLength(uint v) { counterLength = v; }
        public void SetSeedLength(uint v) { seedLength = v; }
        public void SetPrivateTotal(uint v) { privateTotal = v; }
        public void SetPublicTotal(uint v) { publicTotal = v; }
        public void SetPOffset(uint v) { pOffset = v; }
        public void SetQOffset(uint v) { qOffset = v; }
        public void SetGOffset(uint v) { gOffset = v; }
        public void SetXOffset(uint v) { xOffset = v; }
        public void SetPrivateCounterOffset(uint v) { privateCounterOffset = v; }
        public void SetPublicCounterOffset(uint v) { publicCounterOffset = v; }
        public void SetPrivateSeedOffset(uint v) { privateSeedOffset = v; }
        public void SetPublicSeedOffset(uint v) { publicSeedOffset = v; }

        public uint GetPLength() { return pLength; }
        public uint GetQLength() { return qLength; }
        public uint GetGLength() { return gLength; }
        public uint GetXLength() { return xLength; }
        public uint GetYLength() { return yLength; }
        public uint GetCounterLength() { return counterLength; }
        public uint GetSeedLength() { return seedLength; }
        public uint GetPOffset() { return pOffset; }
        public uint GetQOffset() { return qOffset; }
        public uint GetGOffset() { return gOffset; }
        public uint GetXOffset() { return xOffset; }
        public uint GetPrivateCounterOffset() { return privateCounterOffset; }
        public uint GetPublicCounterOffset() { return publicCounterOffset; }
    }
}
