using System;
using System.IO;
using System.Text;
using System.Data;
using System.Security.Cryptography;

namespace RsaKeyLoading
{
    sealed class RsaKeyReader
    {
        /// <summary>
        /// PEM labels accepted as private key types by IsPrivateKeyType.
        /// </summary>
        const string ENCRYPTED = "ENCRYPTED PRIVATE KEY";
        const string PRIVATE = "PRIVATE KEY";
        const string RSA_PRIVATE = "RSA PRIVATE KEY";
        const string DSA_PRIVATE = "DSA PRIVATE KEY";

        /// <summary>
        /// DER bytes compared whole against the algorithm element read from the key, so length and
        /// every byte must match.
        /// </summary>
        static byte[] RsaEncryptionOid = {
                                    0x06, 0x09, 0x2a, 0x86, 0x48, 0x86,
                                    0xf7, 0x0d, 0x01, 0x01, 0x01, 0x05, 0x00
                                };

        public static RSAParameters ReadKeyFile(string keyFile)
        {
            RSAParameters rsaKey;
            using (FileStream fpStream = File.OpenRead(keyFile))
            {
                // Reads the whole file into memory; a single Read call is taken as filling the
                // buffer.
                byte[] bytes = new byte[fpStream.Length];
                fpStream.Read(bytes, 0, bytes.Length);
                rsaKey = ParsePrivateKey(bytes);
            }
            return rsaKey;
        }

        /// <summary>
        /// Takes raw PEM bytes; a "PRIVATE KEY" wrapper is unwrapped first, and the other accepted
        /// labels go straight to the inner RSA sequence. An encrypted body (DEK-Info header) is
        /// decrypted with the passphrase.
        /// </summary>
        public static RSAParameters ParsePrivateKey(byte[] bytes, string passphrase = null)
        {
            string pemType = "";
            byte[] derKey = null;
            DecodePem(bytes, ref pemType, ref derKey, passphrase);
            long position = 0;

            // The wrapped form has an outer sequence, a version and an algorithm element before
            // the inner key; these are stepped over with the shared cursor.
            if (pemType == PRIVATE)
            {
                // The declared length must fit in the bytes left after the header, else the key is
                // rejected.
                if (RsaKeyLoading.DerReader.ReadHeader(derKey, ref position) > derKey.Length - position)
                    throw new Exception("Invalid key.");

                RsaKeyLoading.DerReader.SkipElement(derKey, ref position);
                byte[] sequence = RsaKeyLoading.DerReader.ReadContent(derKey, ref position);
                if (sequence.Length != RsaEncryptionOid.Length)
                    throw new Exception("Invalid key: Sequence OID is not rsaEncryption.");

                for (int x = 0; x < sequence.Length; x++)
                {
                    if (sequence[x] != RsaEncryptionOid[x])
                        throw new Exception("Invalid key: Sequence OID is not rsaEncryption.");
                }

                // Moves the cursor past the header of the element holding the inner key so the
                // next read starts at its sequence.
                RsaKeyLoading.DerReader.ReadHeader(derKey, ref position);
            }

            if (RsaKeyLoading.DerReader.ReadHeader(derKey, ref position) > derKey.Length - position)
                throw new Exception("Invalid key.");

            RSAParameters rsaKey = new RSAParameters();

            // The eight integers are read in the fixed order of the RSA private key structure; the
            // order cannot change.
            RsaKeyLoading.DerReader.SkipElement(derKey, ref position);
            rsaKey.Modulus = RsaKeyLoading.DerReader.ReadContent(derKey, ref position);
            rsaKey.Exponent = RsaKeyLoading.DerReader.ReadContent(derKey, ref position);
            rsaKey.D = RsaKeyLoading.DerReader.ReadContent(derKey, ref position);
            rsaKey.P = RsaKeyLoading.DerReader.ReadContent(derKey, ref position);
            rsaKey.Q = RsaKeyLoading.DerReader.ReadContent(derKey, ref position);
            rsaKey.DP = RsaKeyLoading.DerReader.ReadContent(derKey, ref position);
            rsaKey.DQ = RsaKeyLoading.DerReader.ReadContent(derKey, ref position);
            rsaKey.InverseQ = RsaKeyLoading.DerReader.ReadContent(derKey, ref position);

            return rsaKey;
        }

        public static void DecodePem(byte[] bytes, ref string pemType, ref byte[] data, string passphrase)
        {
            // ASCII decode; only "\n" is removed, so "\r" may stay in the base64 text. The header
            // lines of an encrypted key ("Proc-Type: 4,ENCRYPTED", "DEK-Info: cipher,iv") are left out.
            string text = "";
            string dekInfo = null;
            foreach (string line in Encoding.ASCII.GetString(bytes, 0, bytes.Length).Split('\n'))
            {
                if (line.StartsWith("DEK-Info:"))
                    dekInfo = line.Substring(9).Trim();
                if (line.IndexOf(':') < 0)
                    text += line;
            }
            string header = "-----BEGIN";
            string footer = "-----END";
            string ender = "-----";

            int start = text.IndexOf(header);
            int end = -1;
            string pkType = string.Empty;
            if (start > -1)
            {
                // Label text runs from after "-----BEGIN" to the next "-----", e.g. " RSA PRIVATE
                // KEY".
                start += header.Length;
                end = text.IndexOf(ender, start);
            }
            else
                throw new Exception("Invalid PEM header.");

            if (end > -1)
            {
                pkType = text.Substring(start, end - start);
                pkType = pkType.Trim('\n', '\r', ' ');
                // Unknown labels fail here before any base64 is decoded.
                if (!IsPrivateKeyType(pkType))
                    throw new Exception("Invalid PK Encoded type.");
                pemType = pkType;
            }
            else
                throw new Exception("Invalid PEM header.");

            // Base64 body is everything between the end of the header and "-----END"; the footer
            // label is not checked here.
            start = end + ender.Length;
            end = text.IndexOf(footer, start);
            if (end == -1)
                throw new Exception("Invalid PEM data.");

            string base64 = text.Substring(start, (end - start));
            // Throws FormatException if the body is not valid base64.
            data = Convert.FromBase64String(base64);
            if (dekInfo != null)
                data = DecryptPem(data, dekInfo, passphrase);
        }

        /// <summary>
        /// Decrypts a PEM body with the cipher and IV of its DEK-Info header. The key is OpenSSL's
        /// EVP_BytesToKey with MD5 and one round: MD5 blocks of (previous block, passphrase, first
        /// 8 bytes of the IV) until the key is long enough.
        /// </summary>
        static byte[] DecryptPem(byte[] data, string dekInfo, string passphrase)
        {
            string[] parts = dekInfo.Split(',');
            SymmetricAlgorithm cipher;
            switch (parts[0].Trim())
            {
                case "AES-128-CBC":
                case "AES-192-CBC":
                case "AES-256-CBC":
                    cipher = Aes.Create();
                    cipher.KeySize = int.Parse(parts[0].Substring(4, 3));
                    break;
                case "DES-EDE3-CBC":
                    cipher = TripleDES.Create();
                    break;
                default:
                    throw new Exception("Unsupported key encryption " + parts[0] + ".");
            }
            if (string.IsNullOrEmpty(passphrase))
                throw new Exception("The key is encrypted: a passphrase is needed.");

            byte[] iv = HexToBytes(parts[1].Trim(), cipher.BlockSize / 8);
            byte[] secret = Encoding.UTF8.GetBytes(passphrase);
            byte[] key = new byte[cipher.KeySize / 8];
            byte[] block = new byte[0];
            using (MD5 md5 = MD5.Create())
            {
                for (int done = 0; done < key.Length; done += block.Length)
                {
                    byte[] input = new byte[block.Length + secret.Length + 8];
                    Buffer.BlockCopy(block, 0, input, 0, block.Length);
                    Buffer.BlockCopy(secret, 0, input, block.Length, secret.Length);
                    Buffer.BlockCopy(iv, 0, input, block.Length + secret.Length, 8);
                    block = md5.ComputeHash(input);
                    Buffer.BlockCopy(block, 0, key, done, Math.Min(block.Length, key.Length - done));
                }
            }
            try
            {
                using (ICryptoTransform decryptor = cipher.CreateDecryptor(key, iv))
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
            catch (CryptographicException)
            {
                throw new Exception("Invalid key or wrong passphrase.");
            }
        }


        /// <summary>
        /// Takes the PEM text itself, not a file path; only the "PUBLIC KEY" label gets past this
        /// check.
        /// </summary>
        public static RSAParameters ParsePublicKey(string keyFile)
        {
            string pemType = "";
            byte[] derKey = null;
            DecodePublicPem(keyFile, ref pemType, ref derKey);
            if (pemType != "PUBLIC KEY")
            {
                throw new Exception(string.Format("Invalid key header: {0}.", pemType));
            }

            Asn1Parsing.Asn1Node asn1 = Asn1Parsing.Asn1Node.Parse(derKey);
            if (asn1.GetChildren().Count < 2 || asn1.GetChildren()[0].Type != Asn1Parsing.Asn1Node.Asn1Tag.Sequence || asn1.GetChildren()[1].Type != Asn1Parsing.Asn1Node.Asn1Tag.BitString)
                throw new Exception("Invalid key.");
            // The first child's content bytes are compared with the full encoded OID constant.
            byte[] sequence = asn1.GetChildren()[0].GetValueBytes();
            if (sequence.Length != RsaEncryptionOid.Length)
                throw new Exception("Invalid key: Sequence OID is not rsaEncryption.");
            for (int x = 0; x < sequence.Length; x++)
            {
                if (sequence[x] != RsaEncryptionOid[x])
                    throw new Exception("Invalid key: Sequence OID is not rsaEncryption.");
            }

            if (asn1.GetChildren()[1].GetChildren().Count < 1 || asn1.GetChildren()[1].GetChildren()[0].Type != Asn1Parsing.Asn1Node.Asn1Tag.Sequence)
                throw new Exception("Invalid key.");

            // The bit string's first child is the sequence of modulus and exponent.
            Asn1Parsing.Asn1Node keys = asn1.GetChildren()[1].GetChildren()[0];
            if (keys.GetChildren().Count < 2)
                throw new Exception("Invalid key.");

            RSAParameters rsaProvider = new RSAParameters();
            // GetValueBytes removes a leading zero byte, so the modulus comes back unsigned.
            rsaProvider.Modulus = keys.GetChildren()[0].GetValueBytes();
            rsaProvider.Exponent = keys.GetChildren()[1].GetValueBytes();

            return rsaProvider;
        }

        /// <summary>
        /// Unlike DecodePem, this also requires the footer label to equal the header label.
        /// </summary>
        public static void DecodePublicPem(string peerFile, ref string pemType, ref byte[] data)
        {
            string header = "-----BEGIN";
            string footer = "-----END";
            string ender = "-----";

            string text = peerFile.Replace("\n", "");

            int start = text.IndexOf(header);
            int end = -1;
            string keyType = string.Empty;
            if (start > -1)
            {
                start += header.Length;
                end = text.IndexOf(ender, start);
            }
            else
                throw new Exception("Invalid PEM header.");

            if (end > -1)
            {
                keyType = text.Substring(start, end - start);
                keyType = keyType.Trim('\n', '\r', ' ');
                if (!IsPublicKeyType(keyType))
                    throw new Exception("Invalid Public Key Encoded type.");
                pemType = keyType;
            }
            else
                throw new Exception("Invalid PEM header.");

            start = end + ender.Length;
            end = text.IndexOf(footer, start);
            if (end == -1)
                throw new Exception("Invalid PEM data.");

            // The footer label runs from after "-----END" to the next "-----".
            int footEndIndex = text.IndexOf(ender, end + footer.Length);
            if (footEndIndex > -1)
            {
                string val = text.Substring(end + footer.Length, footEndIndex - (end + footer.Length));
                val = val.Trim('\n', '\r', ' ');
                if (val != keyType)
                    throw new Exception("Invalid Public Key footer " + val + ".");
            }
            else
                throw new Exception("Invalid PEM footer.");

            string base64 = text.Substring(start, (end - start));
            data = Convert.FromBase64String(base64);
        }


        public static bool IsPrivateKeyType(string val)
        {
            if (val.Equals(ENCRYPTED))
                return true;
            if (val.Equals(PRIVATE))
                return true;
            if (val.Equals(RSA_PRIVATE))
                return true;
            if (val.Equals(DSA_PRIVATE))
                return true;
            return false;
        }

        public static bool IsPublicKeyType(string val)
        {
            if (val.Equals("PUBLIC KEY"))
                return true;
            if (val.Equals("RSA PUBLIC KEY"))
                return true;
            return false;
        }

        /// <summary>
        /// length is the number of output bytes, so the string must hold exactly twice as many hex
        /// digits.
        /// </summary>
        public static byte[] HexToBytes(string hexString, int length)
        {
            if (hexString.Length != (length * 2))
                throw new Exception("Invalid IV string.");
            byte[] bytes = new byte[length];

            int val;
            for (int x = 0; x < hexString.Length; x++)
            {
                char chr = hexString[x];
                if (chr >= '0' && chr <= '9')
                    val = (chr - '0');
                else if (chr >= 'A' && chr <= 'F')
                    val = (chr - 'A' + 10);
                else if (chr >= 'a' && chr <= 'f')
                    val = (chr - 'a' + 10);
                else
                    throw new Exception("Invalid character in IV string.");

                // Even indices fill the high nibble and odd ones the low nibble, so "1A" gives
                // 0x1A; this works because the array starts zeroed.
                bytes[x / 2] |= (byte)(val << ((x & 1) == 1 ? 0 : 4));
            }
            return bytes;
        }

        public static RsaKeyLoading.WordState CreateWordState(uint modulusBits)
        {
            RsaKeyLoading.WordState layout = default(RsaKeyLoading.WordState);

            // Fixed sizes added into the running totals below; every later value depends on the
            // setters above having run first.
            uint n = 8;
            uint p = 12;
            uint i = 0;
            layout.SetExponentLength(4);
            layout.SetModulusLength(modulusBits >> 3);
            layout.SetPLength(modulusBits >> 4);
            layout.SetQLength(modulusBits >> 4);
            layout.SetDPLength(modulusBits >> 4);
            layout.SetDQLength(modulusBits >> 4);
            layout.SetInverseQLength(modulusBits >> 4);
            layout.SetDLength(modulusBits >> 3);
            // Total is the sum of the fixed parts and every field length set above.
            layout.SetTotal(n + p + layout.GetModulusLength() + layout.GetPLength() + layout.GetQLength() + layout.GetDPLength() + layout.GetDQLength() + layout.GetInverseQLength() + layout.GetDLength());
            layout.SetPublicTotal(n + p + layout.GetModulusLength());
            i = n;
            layout.SetHeaderEnd(i + 8);
            layout.SetModulusOffset(i + p);
            layout.SetPOffset(layout.GetModulusOffset() + layout.GetModulusLength());
            layout.SetQOffset(layout.GetPOffset() + layout.GetPLength());
            layout.SetDPOffset(layout.GetQOffset() + layout.GetQLength());
            layout.SetDQOffset(layout.GetDPLength() + layout.GetDPOffset());
            layout.SetInverseQOffset(layout.GetDQOffset() + layout.GetDQLength());
            layout.SetDOffset(layout.GetInverseQOffset() + layout.GetInverseQLength());
            return layout;
        }

        public static RsaKeyLoading.BlockState CreateBlockState(uint primeBits)
        {

            RsaKeyLoading.BlockState layout = default(RsaKeyLoading.BlockState);
            // Here both fixed parts are 8, so each total begins at 16 before the field lengths are
            // applied.
            uint n = 8;
            uint p = 8;

            layout.SetPLength(primeBits >> 3);
            layout.SetQLength(20);

            layout.SetGLength(primeBits >> 3);
            layout.SetXLength(20);

            layout.SetYLength(primeBits >> 3);
            layout.SetCounterLength(4);
            layout.SetSeedLength(20);

            layout.SetPrivateTotal(
                n + p +
                    layout.GetPLength() +
                    layout.GetQLength() +
                    layout.GetGLength() +
                    layout.GetXLength() +
                    layout.GetCounterLength() +
                    layout.GetSeedLength());
            layout.SetPublicTotal(
                n + p +
                    layout.GetPLength() +
                    layout.GetQLength() +
                    layout.GetGLength() +
                    layout.GetYLength() +
                    layout.GetCounterLength() +
                    layout.GetSeedLength());

            uint i = n;
            layout.SetPOffset(i + p);
            layout.SetQOffset(layout.GetPOffset() + layout.GetPLength());
            layout.SetGOffset(layout.GetQOffset() + layout.GetQLength());
            layout.SetXOffset(layout.GetGOffset() + layout.GetGLength());
            layout.SetPrivateCounterOffset(layout.GetXOffset() + layout.GetXLength());
            layout.SetPublicCounterOffset(layout.GetXOffset() + layout.GetYLength());
            layout.SetPrivateSeedOffset(layout.GetPrivateCounterOffset() + layout.GetCounterLength());
            layout.SetPublicSeedOffset(layout.GetPublicCounterOffset() + layout.GetCounterLength());

            return layout;
        }


    }
}
