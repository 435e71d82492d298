/*
 * Runs a three-step block cipher over 8-byte blocks, in CBC mode only. Setting Key expands it into
 * three subkey arrays, and CreateEncryptor or CreateDecryptor wraps this instance in a transform
 * that calls EncryptCbc or DecryptCbc block by block. IVValue is the chaining state and is
 * overwritten after every block, so successive calls continue one chain and every transform from
 * this instance shares it. The reversed flag, exposed as Create, swaps the order of the DesCore
 * steps and subkeys in both directions.
 */
using System;
using System.Security.Cryptography;

internal sealed class TripleDesCipher : TripleDesAlgorithm
{
	private const int BlockLength = 8;
	private const int KeyLength = 24;
	/// <summary>
	/// Always 24 bytes; a 16-byte key is stored here in expanded form.
	/// </summary>
	private byte[] key;
	private uint[] firstSubkeys;
	private uint[] secondSubkeys;
	private uint[] thirdSubkeys;
	private bool reversed;
	private static KeySizes[] legalBlockSizes;
	private static KeySizes[] legalKeySizes;

	public TripleDesCipher()
	{
		this.KeySizeValue = 192;
		this.BlockSizeValue = 64;
		this.LegalBlockSizesValue = legalBlockSizes;
		this.LegalKeySizesValue = legalKeySizes;
		this.key = new byte[KeyLength];
		// Assigning Key runs the setter, so the three subkey arrays exist before any transform is
		// created.
		this.Key = new byte[KeyLength];
		this.KeyValue = new byte[KeyLength];
		this.IVValue = new byte[KeyLength];
	}

	public override ICryptoTransform CreateEncryptor()
	{
		if (this.ModeValue == CipherMode.CBC)
		{
			return new CbcEncryptor(this);
		}
		throw new NotSupportedException("Only CBC cipher mode is supported.");
	}

	public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
	{
		// This changes the instance itself, so transforms created from it earlier also see the new
		// key and chaining value.
		Key = rgbKey;
		IV = rgbIV;
		return CreateEncryptor();
	}

	public override ICryptoTransform CreateDecryptor()
	{
		if (this.ModeValue == CipherMode.CBC)
		{
			return new CbcDecryptor(this);
		}
		throw new NotSupportedException("Only CBC cipher mode is supported.");
	}

	public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
	{
		Key = rgbKey;
		IV = rgbIV;
		return CreateDecryptor();
	}

	public void EncryptCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		for (int j = 0; j < count; j += 8)
		{
			// The first DesCore step below reads from IVValue rather than from input, so it works
			// on what this call leaves in IVValue.
			ConstantTimeComparer.a(input, inputOffset + j, 8, this.IVValue, 0);
			// Without reversed the steps are b, a, b with the first, second and third subkeys.
			// With reversed they are a, b, a with the third, second and first. DecryptCbc mirrors
			// each order.
			if (!this.reversed)
			{
				DesCore.b(this.IVValue, 0, output, outputOffset + j, this.firstSubkeys);
				DesCore.a(output, outputOffset + j, output, outputOffset + j, this.secondSubkeys);
				DesCore.b(output, outputOffset + j, output, outputOffset + j, this.thirdSubkeys);
			}
			else
			{
				DesCore.a(this.IVValue, 0, output, outputOffset + j, this.thirdSubkeys);
				DesCore.b(output, outputOffset + j, output, outputOffset + j, this.secondSubkeys);
				DesCore.a(output, outputOffset + j, output, outputOffset + j, this.firstSubkeys);
			}
			// The finished output block becomes the chaining value for the next block and for the
			// next call.
			Buffer.BlockCopy(output, outputOffset + j, this.IVValue, 0, 8);
		}
	}

	public void DecryptCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		// The input block is saved before any output is written, so the chaining value survives
		// when input and output are the same buffer region.
		byte[] j = new byte[8];
		for (int k = 0; k < count; k += 8)
		{
			Buffer.BlockCopy(input, inputOffset + k, j, 0, 8);
			if (!this.reversed)
			{
				DesCore.a(input, inputOffset + k, output, outputOffset + k, this.thirdSubkeys);
				DesCore.b(output, outputOffset + k, output, outputOffset + k, this.secondSubkeys);
				DesCore.a(output, outputOffset + k, output, outputOffset + k, this.firstSubkeys);
			}
			else
			{
				DesCore.b(input, inputOffset + k, output, outputOffset + k, this.firstSubkeys);
				DesCore.a(output, outputOffset + k, output, outputOffset + k, this.secondSubkeys);
				DesCore.b(output, outputOffset + k, output, outputOffset + k, this.thirdSubkeys);
			}
			// ConstantTimeComparer.a gets IVValue and the output block after the three steps; the
			// saved input block then replaces IVValue for the next block.
			ConstantTimeComparer.a(this.IVValue, 0, 8, output, outputOffset + k);
			Buffer.BlockCopy(j, 0, this.IVValue, 0, 8);
		}
	}

	public override void GenerateIV()
	{
		// Produces KeyLength (24) bytes; the IV getter and the block methods read only the first
		// 8.
		this.IVValue = ConstantTimeComparer.a(KeyLength);
	}

	public override void GenerateKey()
	{
		this.KeyValue = ConstantTimeComparer.a(KeyLength);
		// Assigning Key as well copies the bytes into key and rebuilds the subkeys; setting
		// KeyValue alone would do neither.
		this.Key = this.KeyValue;
	}

	public override byte[] Key
	{
		get
		{
			byte[] j = new byte[KeyLength];
			// Returns a copy, so changing it leaves the stored key and the subkeys untouched.
			Buffer.BlockCopy(this.key, 0, j, 0, KeyLength);
			return j;
		}
		set
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			if (value.Length != KeyLength && value.Length != 16)
			{
				throw new ArgumentException("Invalid key length.");
			}
			if (value.Length == KeyLength)
			{
				Buffer.BlockCopy(value, 0, this.key, 0, KeyLength);
			}
			else
			{
				// A 16-byte key is stored as its two 8-byte parts followed by the first part
				// again, so parts K1 K2 become K1 K2 K1.
				Buffer.BlockCopy(value, 0, this.key, 0, 16);
				Buffer.BlockCopy(value, 0, this.key, 16, 8);
			}
			// Each subkey array comes from DesCore.a over one 8-byte third of the stored key, at
			// offsets 0, 8 and 16.
			this.firstSubkeys = DesCore.a(this.key, 0);
			this.secondSubkeys = DesCore.a(this.key, 8);
			this.thirdSubkeys = DesCore.a(this.key, 16);
		}
	}

	public override byte[] IV
	{
		get
		{
			if (this.IVValue == null)
			{
				return null;
			}
			byte[] j = new byte[8];
			Buffer.BlockCopy(this.IVValue, 0, j, 0, 8);
			return j;
		}
		set
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			if (value.Length != 8)
			{
				throw new ArgumentException("Invalid IV length.");
			}
			// The value is copied, so later changes to the caller's array don't reach the chain.
			byte[] j = new byte[8];
			Buffer.BlockCopy(value, 0, j, 0, 8);
			this.IVValue = j;
		}
	}

	/// <summary>
	/// Declared new over the inherited Create name; it only reads and writes the reversed flag.
	/// </summary>
	public new bool Create
	{
		get
		{
			return this.reversed;
		}
		set
		{
			this.reversed = value;
		}
	}

	private static bool AreRangesEqual(byte[] data, int firstOffset, int secondOffset, int length)
	{
		// Compares length bytes of one array at two offsets and returns false at the first
		// difference; a length of 0 gives true.
		for (int j = 0; j < length; j++)
		{
			if (data[firstOffset + j] != data[secondOffset + j])
			{
				return false;
			}
		}
		return true;
	}

	private static bool IsValidKeySize(byte[] key)
	{
		return key.Length == 16 || key.Length == KeyLength;
	}

	public static bool IsWeakKey(byte[] key)
	{
		if (!IsValidKeySize(key))
		{
			throw new CryptographicException("Specified key is not a valid size for this algorithm.");
		}
		// A key is reported when its first and second 8-byte parts are equal, or, for a 24-byte
		// key, when its second and third 8-byte parts are equal.
		return AreRangesEqual(key, 0, 8, 8) || (key.Length == KeyLength && AreRangesEqual(key, 8, 16, 8));
	}

	static TripleDesCipher()
	{
		// The legal block and key sizes both allow exactly 64 bits (minimum and maximum 64, skip
		// 0).
		KeySizes keySizes = new KeySizes(64, 64, 0);
		TripleDesCipher.legalBlockSizes = new KeySizes[]
		{
			keySizes
		};
		keySizes = new KeySizes(64, 64, 0);
		TripleDesCipher.legalKeySizes = new KeySizes[]
		{
			keySizes
		};
	}
}
