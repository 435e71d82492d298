/*
 * Reads and writes TLS hello extensions, keeping only records of type 65281 (0xFF01).
 * TlsExtension.ParseExtensions walks type-length-value records and hands that type to
 * RenegotiationInfoExtension, skipping all others. That class checks the inner length byte and
 * copies the body. It can also serialize itself and compare its body with stored verify data.
 */
using System;
using System.Collections.Generic;

internal abstract class TlsExtension
{
    public ExtensionKind Kind;

    public abstract int Size { get; }

    public abstract void WriteTo(byte[] buf, int buffOffset);

    protected TlsExtension(ExtensionKind extensionType)
    {
        Kind = extensionType;
    }

    /// <summary>
    /// Each record is a 2-byte big-endian type, then a 2-byte big-endian length, then the body.
    /// After the header, offset sits on the length's low byte, so both branches add one extra to
    /// land on the next record.
    /// </summary>
    public static List<TlsExtension> ParseExtensions(byte[] array, int offset, int length)
    {
        var res = new List<TlsExtension>();
        var extendedEndIndex = length + offset;
        while (offset < extendedEndIndex)
        {
            int extensionNum = (array[offset] << 8) + array[++offset];
            int num = array[++offset] << 8;
            int extensionLength = num + array[++offset];
            // A record of this type must hold at least its own inner length byte, so a zero length
            // is a protocol error.
            if (extensionLength < 1 && extensionNum == 65281)
                throw new ProviderException(ErrorCode.ProtocolError,
                    string.Format("Invalid '{0}' extension.", extensionNum));

            if (extensionNum == 65281)
            {
                TlsExtension ext = RenegotiationInfoExtension.ParseExtensions(array, ++offset, extensionLength);
                res.Add(ext);
                offset += extensionLength;
            }
            else
            {
                offset += extensionLength + 1;
            }
        }
        return res;
    }
}

internal class RenegotiationInfoExtension : TlsExtension
{
    private byte[] m_data;

    public RenegotiationInfoExtension(byte[] data) : base(ExtensionKind.RenegotiationInfo)
    {
        m_data = data;
    }

    public bool IsEmpty
    {
        get { return m_data.Length == 0; }
    }

    /// <summary>
    /// Two type bytes, two length bytes and one inner length byte precede the data, so 12 data
    /// bytes give a Size of 17.
    /// </summary>
    public override int Size
    {
        get { return 5 + m_data.Length; }
    }

    /// <summary>
    /// Writes type 0xFF01, then the outer length (data + 1) big-endian, then the one-byte inner
    /// length and the data. buf needs Size free bytes from buffOffset.
    /// </summary>
    public override void WriteTo(byte[] buf, int buffOffset)
    {
        buf[buffOffset] = 255;
        buf[++buffOffset] = 0x01;
        int extensionLength = m_data.Length + 1;
        buf[++buffOffset] = (byte) (extensionLength >> 8);
        buf[++buffOffset] = (byte) extensionLength;
        buf[++buffOffset] = (byte) m_data.Length;
        Array.Copy(m_data, 0, buf, ++buffOffset, m_data.Length);
    }

    /// <summary>
    /// Returns true only when the data is exactly initialClientVerify followed by
    /// initialClientServerVerify. The total length is checked first, then each byte.
    /// </summary>
    public bool Matches(byte[] initialClientVerify, byte[] initialClientServerVerify)
    {
        if (m_data.Length != initialClientVerify.Length + initialClientServerVerify.Length)
            return false;

        for (int i = 0; i < initialClientVerify.Length; ++i)
        {
            if (m_data[i] != initialClientVerify[i])
                return false;
        }

        for (int i = 0; i < initialClientServerVerify.Length; ++i)
        {
            if (m_data[initialClientVerify.Length + i] != initialClientServerVerify[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// endIndex is the first body byte, which must equal extensionLength - 1. The bytes that follow
    /// become the data: body 0C plus 12 bytes yields a 12-byte extension.
    /// </summary>
    public static new RenegotiationInfoExtension ParseExtensions(byte[] array, int endIndex, int extensionLength)
    {
        if (array[endIndex] != extensionLength - 1)
            throw new ProviderException(ErrorCode.ProtocolError, "Invalid RenegotiationInfo extension");

        var data = new byte[extensionLength - 1];
        Buffer.BlockCopy(array, ++endIndex, data, 0, data.Length);

        return new RenegotiationInfoExtension(data);
    }
}
