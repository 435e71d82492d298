using System;

namespace Lr2C2MyxQRpKeKNdEp5
{
    /// <summary>
    /// Minimal DER reader of RsaKeyReader: element headers and contents at a shared cursor.
    /// </summary>
    internal static class DerReader
    {
        /// <summary>Reads the tag and length of the element at the cursor and returns the length;
        /// the cursor moves to the element's content.</summary>
        public static long tOHDjsAbp7(byte[] der, ref long position)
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
        public static void QZRDS9uCrn(byte[] der, ref long position)
        {
            long length = tOHDjsAbp7(der, ref position);
            position += length;
        }

        /// <summary>Returns the content of the element at the cursor and moves past it.</summary>
        public static byte[] C7xD4j0JH4(byte[] der, ref long position)
        {
            long length = tOHDjsAbp7(der, ref position);
            if (length > der.Length - position)
                throw new Exception("Invalid key.");
            byte[] content = new byte[length];
            Buffer.BlockCopy(der, (int)position, content, 0, (int)length);
            position += length;
            return content;
        }
    }
}

namespace ptNLf0yWv3Q8m42O3kI
{
    /// <summary>
    /// Byte sizes and offsets of the fields of a CryptoAPI RSA private key blob (RsaKeyReader.CreateWordState).
    /// </summary>
    internal struct WordState
    {
        private uint exponentLength, modulusLength, pLength, qLength, dpLength, dqLength, inverseQLength, dLength;
        private uint total, publicTotal, headerEnd, modulusOffset, pOffset, qOffset, dpOffset, dqOffset, inverseQOffset, dOffset;

        public void vH8eLbLoqX(uint v) { exponentLength = v; }
        public void ktSeh3ErWc(uint v) { modulusLength = v; }
        public void lM9ebQYRox(uint v) { pLength = v; }
        public void WCOemcSSux(uint v) { qLength = v; }
        public void xn5eq3B13M(uint v) { dpLength = v; }
        public void ccXejx6jut(uint v) { dqLength = v; }
        public void TP9ezPnQ7n(uint v) { inverseQLength = v; }
        public void sgQIf3Ij6K(uint v) { dLength = v; }
        public void Q2nIW0XkL8(uint v) { total = v; }
        public void KP6IdfJmFY(uint v) { publicTotal = v; }
        public void NoUIVVeLUP(uint v) { headerEnd = v; }
        public void KS6IXytLTa(uint v) { modulusOffset = v; }
        public void cPbIAleaMr(uint v) { pOffset = v; }
        public void n54ITpxipT(uint v) { qOffset = v; }
        public void G0HIEl5fEL(uint v) { dpOffset = v; }
        public void a9oIHIVGY4(uint v) { dqOffset = v; }
        public void dDbIDgwSJD(uint v) { inverseQOffset = v; }
        public void XaPIgiIiGN(uint v) { dOffset = v; }

        public uint t3HenUSrUd() { return modulusLength; }
        public uint qqVeFJJD3A() { return pLength; }
        public uint Rk8eYuoiSP() { return qLength; }
        public uint c28IK8UEXq() { return dpLength; }
        public uint PVye43EWk0() { return dqLength; }
        public uint MFWerMOaG7() { return inverseQLength; }
        public uint TLXIseFCFZ() { return dLength; }
        public uint WlZIyA5u8a() { return modulusOffset; }
        public uint cmuIGV80Rx() { return pOffset; }
        public uint WPAI6A4Ypd() { return qOffset; }
        public uint FFDeRQXBOo() { return dpOffset; }
        public uint BdMIPQuobe() { return dqOffset; }
        public uint e7iIZPeMTE() { return inverseQOffset; }

        // the field sizes as Tcp.cs reads them
        public uint t() { return exponentLength; }
        public uint u() { return modulusLength; }
        public uint v() { return pLength; }
        public uint w() { return qLength; }
        public uint x() { return dpLength; }
        public uint y() { return dqLength; }
        public uint z() { return inverseQLength; }
        public uint aa() { return dLength; }
    }
}

namespace c7jenSyqiNjnxy6SBq7
{
    /// <summary>
    /// Byte sizes and offsets of the fields of a CryptoAPI DSA key blob (RsaKeyReader.CreateBlockState).
    /// </summary>
    internal struct BlockState
    {
        private uint pLength, qLength, gLength, xLength, yLength, counterLength, seedLength, privateTotal, publicTotal;
        private uint pOffset, qOffset, gOffset, xOffset, privateCounterOffset, publicCounterOffset, privateSeedOffset, publicSeedOffset;

        public void z92ItFy46y(uint v) { pLength = v; }
        public void vJEISIlcQA(uint v) { qLength = v; }
        public void of4I9uSVli(uint v) { gLength = v; }
        public void UEqgxYrZ9K(uint v) { xLength = v; }
        public void zr4gOeRHya(uint v) { yLength = v; }
        public void GBmgBKAtLx(uint v) { counterLength = v; }
        public void wTxg1GKKsO(uint v) { seedLength = v; }
        public void UAUg34qMj2(uint v) { privateTotal = v; }
        public void VfugNMw09P(uint v) { publicTotal = v; }
        public void NkVg7oSmrI(uint v) { pOffset = v; }
        public void MEPgU5QU7a(uint v) { qOffset = v; }
        public void y2MgvW02oC(uint v) { gOffset = v; }
        public void OEJgodpxci(uint v) { xOffset = v; }
        public void I8XgeA6QsW(uint v) { privateCounterOffset = v; }
        public void SH0g8d2Oqc(uint v) { publicCounterOffset = v; }
        public void KoigpyVndi(uint v) { privateSeedOffset = v; }
        public void nExgCMPX6A(uint v) { publicSeedOffset = v; }

        public uint WsQImhqxlj() { return pLength; }
        public uint oGGIqyX0ep() { return qLength; }
        public uint UHDIjg71AZ() { return gLength; }
        public uint VKkIzTaj9C() { return xLength; }
        public uint mKmgfCNSmY() { return yLength; }
        public uint PZpgVWBSpq() { return counterLength; }
        public uint rtggXI611W() { return seedLength; }
        public uint T9pgAWW42Z() { return pOffset; }
        public uint zlcgTrMCsN() { return qOffset; }
        public uint NtlgEsspuZ() { return gOffset; }
        public uint RUagHBfUdx() { return xOffset; }
        public uint EBygDOP3ro() { return privateCounterOffset; }
        public uint wH8ggUtohI() { return publicCounterOffset; }
    }
}
