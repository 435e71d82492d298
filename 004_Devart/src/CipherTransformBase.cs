/*
 * Adapts a TripleDesCipher to ICryptoTransform. Block sizes come from the cipher's BlockSize, and
 * subclasses validate their arguments before handing whole blocks to the cipher. The final block
 * goes through the same TransformBlock with no padding. The chaining value lives in the cipher
 * rather than here, so every transform created from one cipher instance shares it and advances it.
 */
using System;
using System.Security.Cryptography;

internal abstract class CipherTransformBase : ICryptoTransform, IDisposable
{
	public CipherTransformBase(TripleDesCipher cipher)
	{
		this.cipher = cipher;
	}

	public bool CanReuseTransform
	{
		get
		{
			return true;
		}
	}

	public bool CanTransformMultipleBlocks
	{
		get
		{
			return true;
		}
	}

	public int InputBlockSize
	{
		get
		{
			// With the cipher's 64-bit BlockSize this is 8 bytes, the unit that ValidateArguments
			// requires.
			return this.cipher.BlockSize / 8;
		}
	}

	public int OutputBlockSize
	{
		get
		{
			return this.cipher.BlockSize / 8;
		}
	}

	/// <summary>
	/// Returns 0 and writes nothing; the CBC subclasses override it.
	/// </summary>
	public virtual int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		return 0;
	}

	public virtual byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		// No padding is added or removed, so the output length equals inputCount. An empty final
		// block yields an empty result.
		byte[] j = new byte[inputCount];
		if (inputCount == 0)
		{
			return j;
		}
		// A final block whose length is not a multiple of the block size, such as 5 bytes, is
		// rejected here by ValidateArguments.
		this.TransformBlock(inputBuffer, inputOffset, inputCount, j, 0);
		return j;
	}

	protected void ValidateArguments(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		if (inputBuffer == null)
		{
			throw new ArgumentNullException("inputBuffer");
		}
		if (outputBuffer == null)
		{
			throw new ArgumentNullException("outputBuffer");
		}
		if (inputOffset < 0)
		{
			throw new ArgumentOutOfRangeException("Negative offset is invalid");
		}
		if (inputCount <= 0 || inputCount % this.InputBlockSize != 0 || inputCount > inputBuffer.Length)
		{
			throw new ArgumentException("Invalid input arguments");
		}
		// Written as a subtraction so that offset and count are never added together. For example,
		// length 24, count 16 and offset 9 give 8 < 9, so it throws.
		if (inputBuffer.Length - inputCount < inputOffset)
		{
			throw new ArgumentException("Input buffer doesn't contain enough data");
		}
	}

	public void Dispose()
	{
		this.cipher = null;
	}

	protected TripleDesCipher cipher;
}
