/*
 * Triple-DES in CBC mode over 8-byte blocks, with the key split into three DES key schedules. The
 * key setter builds the schedules, and the IV setter and GenerateIV record a starting IV. Each
 * CreateEncryptor or CreateDecryptor call resets the working IV to that start before returning a
 * CBC transform that wraps this instance. EncryptBlocks and DecryptBlocks then chain through the
 * working IV, so successive calls on one cipher continue a single chain. The decryptMode flag
 * reverses the triple-DES pass inside both block methods.
 */
using System;
using System.Security.Cryptography;
using KmXalaocltQv1Gohj8e;
using NBMZgtoFIHyMKm0CSmk;
using PoDHvWoRujt2R7vVQq7;
using ypw4u5sJri770ceNhYN;
using yZap325FaUSfROVMy1g;

namespace Cryptography.TripleDes
{
    internal sealed class TripleDesCipher : SymmetricCipherBase
    {
        private byte[] keyBytes;
        private uint[] firstKeySchedule;
        private uint[] secondKeySchedule;
        private uint[] thirdKeySchedule;
        private bool decryptMode;
        /// <summary>
        /// Starting IV, copied back into IVValue whenever a transform is created; IVValue itself
        /// changes as blocks are processed.
        /// </summary>
        private byte[] initialIV;

        private static KeySizes[] legalBlockSizes =
        {
            new KeySizes(64, 64, 0)
        };
        private static KeySizes[] legalKeySizes =
        {
            new KeySizes(64, 64, 0)
        };

        public TripleDesCipher()
        {
            KeySizeValue = 192;
            BlockSizeValue = 64; //64bits
            LegalBlockSizesValue = legalBlockSizes;
            LegalKeySizesValue = legalKeySizes;
            keyBytes = new byte[24];
            // Going through the Key setter builds all three key schedules, so they are set from
            // construction on.
            Key = new byte[24];
            KeyValue = new byte[24];
            // The IV buffers start at 24 bytes, but the block methods and the IV getter use only
            // the first 8.
            IVValue = new byte[24];
            initialIV = new byte[24];
        }

        public override ICryptoTransform CreateEncryptor()
        {
            // Restarting from the stored IV makes each new transform begin a fresh chain instead
            // of continuing from the last ciphertext block.
            IVValue = (byte[])initialIV.Clone();
            if(ModeValue == CipherMode.CBC){
                return new CbcEncryptor(this);
            }
            throw new NotSupportedException("Only CBC cipher mode is supported.");
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            // The setters validate lengths, rebuild the key schedules and record the new starting
            // IV before delegating.
            Key = key;
            IV = iv;
            return CreateEncryptor();
        }

        public override ICryptoTransform CreateDecryptor()
        {
            IVValue = (byte[])initialIV.Clone();
            if (ModeValue == CipherMode.CBC)
                return new CbcDecryptor(this);
            throw new NotSupportedException("Only CBC cipher mode is supported.");
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            Key = key;
            IV = iv;
            return CreateDecryptor();
        }

        public void EncryptBlocks(byte[] inputBuffer, int inputOffset, int inputCount,
            byte[] outputBuffer, int outputOffset)
        {
            for (var x = 0; x < inputCount; x += 8)
            {
                // The XOR leaves the plaintext block combined with the previous ciphertext (or the
                // IV) in IVValue, and that combined block feeds the cipher.
                BlockPrimitives.XorBlock(inputBuffer, inputOffset + x, 8, IVValue, 0);

                // Normal mode runs encrypt-decrypt-encrypt with schedules one, two and three;
                // decrypt mode runs the inverse, decrypt-encrypt-decrypt with schedules three, two
                // and one.
                if (!decryptMode)
                {
                    DesCore.EncryptBlock(IVValue, 0,
                        outputBuffer, outputOffset + x, firstKeySchedule);
                    DesCore.DecryptBlock(outputBuffer, outputOffset + x,
                        outputBuffer, outputOffset + x, secondKeySchedule);
                    DesCore.EncryptBlock(outputBuffer, outputOffset + x,
                        outputBuffer, outputOffset + x, thirdKeySchedule);
                }
                else
                {
                    DesCore.DecryptBlock(IVValue, 0,
                        outputBuffer, outputOffset + x, thirdKeySchedule);
                    DesCore.EncryptBlock(outputBuffer, outputOffset + x,
                        outputBuffer, outputOffset + x, secondKeySchedule);
                    DesCore.DecryptBlock(outputBuffer, outputOffset + x,
                        outputBuffer, outputOffset + x, firstKeySchedule);
                }

                // The new ciphertext block becomes the chaining value for the next block and for
                // the next call.
                Buffer.BlockCopy(outputBuffer, outputOffset + x, IVValue, 0, 8);
            }
        }

        public void DecryptBlocks(byte[] inputBuffer, int inputOffset, int inputCount,
            byte[] outputBuffer, int outputOffset)
        {
            // Each ciphertext block is saved before processing because output may overlap input,
            // and writing in place would otherwise destroy the value the next block needs as its
            // IV.
            var encryptedByteIV = new byte[8];

            for (var x = 0; x < inputCount; x += 8)
            {
                Buffer.BlockCopy(inputBuffer, inputOffset + x, encryptedByteIV, 0, 8);

                if (!decryptMode)
                {
                    DesCore.DecryptBlock(inputBuffer, inputOffset + x,
                        outputBuffer, outputOffset + x, thirdKeySchedule);
                    DesCore.EncryptBlock(outputBuffer, outputOffset + x,
                        outputBuffer, outputOffset + x, secondKeySchedule);
                    DesCore.DecryptBlock(outputBuffer, outputOffset + x,
                        outputBuffer, outputOffset + x, firstKeySchedule);
                }
                else
                {
                    DesCore.EncryptBlock(inputBuffer, inputOffset + x,
                        outputBuffer, outputOffset + x, firstKeySchedule);
                    DesCore.DecryptBlock(outputBuffer, outputOffset + x,
                        outputBuffer, outputOffset + x, secondKeySchedule);
                    DesCore.EncryptBlock(outputBuffer, outputOffset + x,
                        outputBuffer, outputOffset + x, thirdKeySchedule);
                }

                // XOR with the previous ciphertext (or the IV) recovers the plaintext in
                // outputBuffer.
                BlockPrimitives.XorBlock(IVValue, 0, 8, outputBuffer, outputOffset + x);
                Buffer.BlockCopy(encryptedByteIV, 0, IVValue, 0, 8);
            }
        }

        public override void GenerateIV()
        {
            // Twenty-four random bytes are drawn, but only the first 8 take part in chaining; the
            // copy becomes the starting IV for later transforms.
            IVValue = BlockPrimitives.GetRandomBytes(24);
            initialIV = (byte[])IVValue.Clone();
        }

        public override void GenerateKey()
        {
            KeyValue = BlockPrimitives.GetRandomBytes(24);
            // Assigning through Key rebuilds the three schedules from the new bytes.
            Key = KeyValue;
        }

        /// <summary>
        ///     Gets or sets the secret key for the symmetric algorithm.
        ///     The key must be 128 or 192 bits long.
        /// </summary>
        public override byte[] Key
        {
            get
            {
                // Returns a copy, so callers cannot alter the stored key bytes.
                var tmp = new byte[24];
                Buffer.BlockCopy(keyBytes, 0, tmp, 0, 24);
                return tmp;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                if (value.Length != 24 && value.Length != 16)
                    throw new ArgumentException("Invalid key length.");

                // If key length is 16 bytes, convert to 16 + 8 byte key
                if (value.Length == 24)
                {
                    Buffer.BlockCopy(value, 0, keyBytes, 0, 24);
                }
                else
                {
                    // Example: a 16-byte key k0..k15 makes keyBytes k0..k15 followed by k0..k7, so
                    // the third schedule matches the first.
                    Buffer.BlockCopy(value, 0, keyBytes, 0, 16);
                    Buffer.BlockCopy(value, 0, keyBytes, 16, 8);
                }

                // Each schedule comes from one 8-byte third of keyBytes, at offsets 0, 8 and 16.
                firstKeySchedule = DesCore.CreateKeySchedule(keyBytes, 0);
                secondKeySchedule = DesCore.CreateKeySchedule(keyBytes, 8);
                thirdKeySchedule = DesCore.CreateKeySchedule(keyBytes, 16);
            }
        }
        
        public override byte[] IV
        {
            get
            {
                if (IVValue == null)
                    return null;

                // Returns a copy of the first 8 bytes of the working IV. After blocks have been
                // processed, this is the current chaining value, not the starting IV.
                var tmp = new byte[8];
                Buffer.BlockCopy(IVValue, 0, tmp, 0, 8);
                return tmp;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                if (value.Length != 8) 
                    throw new ArgumentException("Invalid IV length.");

                var tmp = new byte[8];

                Buffer.BlockCopy(value, 0, tmp, 0, 8);
                IVValue = tmp;
                // Setting both fields makes this IV the value that each later Create call restarts
                // from.
                initialIV = (byte[])tmp.Clone();
            }
        }

        public bool GetDecryptMode()
        {
            return decryptMode;
        }

        /// <summary>
        /// Changing this swaps the order of DES operations and schedules in both EncryptBlocks and
        /// DecryptBlocks for later blocks.
        /// </summary>
        public void SetDecryptMode(bool value)
        {
            decryptMode = value;
        }

        private static bool ArrayBlockCompare(byte[] source, int start1, int start2, int count)
        {
            // Compares two ranges of the same array and returns at the first differing byte.
            for (var i = 0; i < count; i++)
                if (source[start1 + i] != source[start2 + i])
                    return false;
            return true;
        }

        /// <summary>
        ///     Checks if key is 128 or 192 bits.
        /// </summary>
        /// <param name="rgbKey">Key to check.</param>
        /// <returns>True if key is 128 or 192 bits, false otherwise.</returns>
        private static bool ValidKeySize(byte[] rgbKey)
        {
            if (rgbKey.Length != 16 && rgbKey.Length != 24)
                return false;

            return true;
        }

        /// <summary>
        ///     Returns a bool indicating if key is weak for DES.
        /// </summary>
        public static bool IsWeakKey(byte[] rgbKey)
        {
            if (!ValidKeySize(rgbKey))
                throw new CryptographicException("Specified key is not a valid size for this algorithm.");
            // Example: a 24-byte key whose bytes 8..15 equal bytes 16..23 is reported weak. A
            // 16-byte key always returns false, and any other length throws.
            return rgbKey.Length == 24 && ArrayBlockCompare(rgbKey, 8, 16, 8);
        }
    }
}
