using System;
using System.Collections.Generic;
using Asn1Parsing;

namespace Asn1Parsing
{
    /// <summary>
    /// Node of a parsed ASN.1 structure.
    /// </summary>
    sealed partial class Asn1Node
    {
        /// <summary>
        /// Children are parsed eagerly in the constructor, so the tree is complete once built.
        /// </summary>
        private readonly List<Asn1Node> _children = new List<Asn1Node>();
        /// <summary>
        /// Shared input buffer; nodes store offsets into it instead of copying data.
        /// </summary>
        private readonly byte[] _image;
        private Asn1Tag _type;
        private int _contentLength;
        private int _length;
        private int _offset;

        // constructor Asn1 object
        private Asn1Node(byte[] asnImage, int offset, int contentOffset, int contentLength, Asn1Tag type)
        {
            _image = asnImage;
            Type = type;

            SetOffset(offset);
            SetContentLength(contentLength);

            // total length of Asn1 object: header and content
            Length = contentLength + (contentOffset - offset);

            // Only these two tags are parsed recursively; any other tag keeps its content as raw
            // bytes.
            if (type == Asn1Tag.Sequence || type == Asn1Tag.BitString)
            {
                // SEQUENCE and BIT STRING may contain internally one or more ASN.1 objects
                int childOffset = contentOffset;
                int childLength = contentLength;
                if (type == Asn1Tag.BitString)
                {
                    // A bit string is only accepted with zero unused bits, so its first content
                    // byte is skipped as a count and not parsed as a child.
                    if (asnImage[contentOffset] != 0)
                        throw new Exception("Invalid ASN.1 structure: BIT STRING contains the number of unused bits.");
                    childOffset++;
                    childLength--;
                }
                while (childOffset < contentOffset + contentLength)
                {
                    Asn1Node obj = Parse(asnImage, childOffset, childLength);
                    // Each child starts right after the previous one ends; the remaining length
                    // shrinks to match.
                    childOffset = obj.GetOffset() + obj.Length;
                    childLength = contentLength - (childOffset - contentOffset);
                    _children.Add(obj);
                }
            }
        }

        public Asn1Tag Type
        {
            get { return _type; }
            private set { _type = value; }
        }

        public int GetContentLength()
        {
            return _contentLength;
        }

        private void SetContentLength(int value)
        {
            _contentLength = value;
        }

        public int Length
        {
            get { return _length; }
            private set { _length = value; }
        }

        public int GetOffset()
        {
            return _offset;
        }

        private void SetOffset(int value)
        {
            _offset = value;
        }

        public List<Asn1Node> GetChildren()
        {
            return _children;
        }

        /// <summary>
        /// Get raw Asn1 content
        /// </summary>
        /// <returns>Asn1 content</returns>
        public byte[] GetValueBytes()
        {
            // Content length and offset
            int dataLength = GetContentLength();
            // The header size is Length minus content length, e.g. a 3-byte content with a 2-byte
            // header starts at offset plus 2.
            int dataOffset = GetOffset() + (Length - GetContentLength());

            // If object is an integer with a leading zero byte then skip that byte
            if (Type == Asn1Tag.Integer && _image[dataOffset] == 0)
            {
                dataOffset++;
                dataLength--;
            }

            byte[] data = new byte[dataLength];
            Buffer.BlockCopy(_image, dataOffset, data, 0, dataLength);
            return data;
        }

        /// <summary>
        /// Get Asn1 object raw data 
        /// </summary>
        /// <returns></returns>
        public byte[] GetEncodedBytes()
        {
            byte[] data = new byte[Length];
            Buffer.BlockCopy(_image, GetOffset(), data, 0, Length);
            return data;
        }

        /// <summary>
        /// Obtainer Asn1 object from binary image
        /// </summary>
        /// <param name="asnImage"></param>
        /// <returns>Asn1 object</returns>
        public static Asn1Node Parse(byte[] asnImage)
        {
            if (asnImage == null)
                throw new ArgumentNullException("image");
            return Parse(asnImage, 0, asnImage.Length);
        }

        /// <summary>
        /// Get Asn1 object from binary image
        /// </summary>
        /// <param name="asnImage"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns>Asn1 object</returns>
        public static Asn1Node Parse(byte[] asnImage, int offset, int length)
        {
            if (asnImage == null)
                throw new ArgumentNullException("image");
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset");
            // Tag and length byte need at least 2 bytes.
            if (length < 2)
                throw new ArgumentOutOfRangeException("length");
            if (length > asnImage.Length - offset)
                throw new Exception("Invalid ASN.1 structure.");
            int currOffset = offset;
            // tag
            Asn1Tag type = (Asn1Tag)asnImage[currOffset++];

            // Only tags listed in Asn1Tag are accepted; anything else throws.
            if (!Enum.IsDefined(typeof(Asn1Tag), type))
                throw new Exception("Invalid object tag.");
            // content length
            int contentLength = ReadContentLength(asnImage, ref currOffset);

            // The content must fit inside the given span, which keeps children inside their
            // parent.
            if (contentLength > length - (currOffset - offset))
                throw new Exception("Invalid ASN.1 structure.");

            return new Asn1Node(asnImage, offset, currOffset, contentLength, type);
        }

        /// <summary>
        /// Obtain content length of Asn1 object
        /// </summary>
        /// <param name="asnImage"></param>
        /// <param name="currOffset"></param>
        /// <returns>Content length</returns>
        private static int ReadContentLength(byte[] asnImage, ref int currOffset)
        {
            long contentLength = 0;

            if (currOffset >= asnImage.Length)
                throw new Exception("Invalid ASN.1: Unexpected object length.");
            // 0x80 means indefinite length, which is rejected.
            if (asnImage[currOffset] == 0x80)
                throw new Exception("Invalid ASN.1: Unsupported  object of indefinite length.");
            if (asnImage[currOffset] < 0x80)
            {
                contentLength = asnImage[currOffset++];
            }
            else
            {
                // Long form: the low 7 bits give the number of following length bytes, e.g. 82 01
                // 0A gives 266.
                int numOfContentLengthBytes = asnImage[currOffset++] & 0x7F;
                // Up to 4 length bytes; their value is capped at int.MaxValue below, so the cast
                // to int cannot overflow.
                if (numOfContentLengthBytes > 4)
                    throw new Exception("Invalid ASN.1: Unexpected object length.");
                if (currOffset - 1 + numOfContentLengthBytes >= asnImage.Length)
                    throw new Exception("Invalid ASN.1: Unexpected object length.");
                while (numOfContentLengthBytes-- > 0)
                {
                    contentLength <<= 8;
                    contentLength |= asnImage[currOffset++];
                }
                if (contentLength > MaximumAsnObjectLength)
                    throw new Exception("Invalid ASN.1: Unexpected object length.");
            }

            return (int)contentLength;
        }

        private static readonly long MaximumAsnObjectLength = int.MaxValue;

    }
}
