/*
 * Base for triple-DES transforms that wrap a TripleDesCipher and take their block size from it.
 * Subclasses override TransformBlock. TransformFinalBlock calls it once over the whole final input
 * without padding, and ValidateArguments checks the input range.
 */
using System;
using System.Security.Cryptography;
using Cryptography.TripleDes;

namespace Cryptography.Transforms
{
    internal abstract class TripleDesTransformBase : ICryptoTransform
    {
        protected TripleDesCipher Cipher;

        public TripleDesTransformBase(TripleDesCipher encryption)
        {
            this.Cipher = encryption;
        }

        public virtual int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer,
            int outputOffset)
        {
            // Returns 0 unless overridden; the base does no work.
            return 0;
        }

        public virtual byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            var output = new byte[inputCount];
            // Zero input returns an empty array without calling TransformBlock.
            if (inputCount == 0)
                return output;
            TransformBlock(inputBuffer, inputOffset, inputCount, output, 0);
            return output;
        }

        protected void ValidateArguments(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer,
            int outputOffset)
        {
            if (inputBuffer == null)
                throw new ArgumentNullException(nameof(inputBuffer));
            if (outputBuffer == null)
                throw new ArgumentNullException(nameof(outputBuffer));
            if (inputOffset < 0)
                throw new ArgumentOutOfRangeException("Negative offset is invalid");
            // With the 64-bit block, InputBlockSize is 8, so 16 bytes pass and 12 bytes are
            // rejected.
            if (inputCount <= 0
                || (inputCount % InputBlockSize) != 0
                || inputCount > inputBuffer.Length)
                throw new ArgumentException("Invalid input arguments");
            // Example: for a 16-byte buffer and count 8, offset 8 passes but offset 9 throws,
            // since 16 - 8 < 9.
            if ((inputBuffer.Length - inputCount) < inputOffset)
                throw new ArgumentException("Input buffer doesn't contain enough data");
        }

        public void Dispose()
        {
            Cipher = null;
        }

        public bool CanReuseTransform => true;

        public bool CanTransformMultipleBlocks => true;

        public int InputBlockSize => Cipher.BlockSize / 8;

        public int OutputBlockSize => Cipher.BlockSize / 8;
    }
}
