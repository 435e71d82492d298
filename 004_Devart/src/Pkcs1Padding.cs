/*
 * Builds and strips PKCS#1 v1.5 blocks held as BigNumber values, using random nonzero filler for
 * type 2 and 0xFF filler for type 1.
 */
using System;

internal class Pkcs1Padding {
	public static BigNumber PadRandom(BigNumber data, int blockLength, Random random) {
		int dataLength = (data.BitLength() + 7) / 8;
		// If the data leaves fewer than three spare bytes, this length is negative and the
		// allocation throws.
		byte[] padding = new byte[blockLength - dataLength - 3];
		for (int i = 0; i < padding.Length; i++) {
			byte[] value = new byte[1];
			random.NextBytes(value);
			while (value[0] == 0) {
				random.NextBytes(value);
			}
			padding[i] = value[0];
		}
		BigNumber paddingNumber = new BigNumber(padding);
		// Counting from the low end, the layout is data, one zero byte, filler, then the marker at
		// byte blockLength−2, with the top byte left zero. For blockLength 128 and 35 data bytes,
		// the filler fills bytes 36–125.
		paddingNumber = BigNumber.ShiftLeft(paddingNumber, (dataLength + 1) * 8);
		return BigNumber.Or(BigNumber.Or(BigNumber.ShiftLeft(new BigNumber(2L), (blockLength - 2) * 8), paddingNumber), data);
	}

	public static BigNumber PadFixed(BigNumber data, int blockLength) {
		int dataLength = (data.BitLength() + 7) / 8;
		byte[] padding = new byte[blockLength - dataLength - 3];
		for (int i = 0; i < padding.Length; i++) {
			padding[i] = byte.MaxValue;
		}
		BigNumber paddingNumber = new BigNumber(padding);
		paddingNumber = BigNumber.ShiftLeft(paddingNumber, (dataLength + 1) * 8);
		return BigNumber.Or(BigNumber.Or(BigNumber.ShiftLeft(new BigNumber(1L), (blockLength - 2) * 8), paddingNumber), data);
	}

	public static BigNumber Unpad(BigNumber data, int blockType) {
		byte[] bytes = data.ToByteArray();
		if (bytes[0] != blockType) {
			throw new System.Exception(string.Format("Invalid PKCS1 padding {0}", blockType));
		}
		int i;
		// For type 1, each byte before the first zero must be 0xFF. The result starts at that
		// zero, so 01 FF FF 00 AB CD yields 0xABCD.
		for (i = 1; i < bytes.Length; i++) {
			if (bytes[i] == 0) {
				break;
			}
			if (blockType == 1 && bytes[i] != byte.MaxValue) {
				throw new System.Exception("Invalid PKCS1 padding, corrupt data");
			}
		}
		if (i == bytes.Length) {
			throw new System.Exception("Invalid PKCS1 padding, corrupt data");
		}
		byte[] result = new byte[bytes.Length - i];
		System.Array.Copy(bytes, i, result, 0, result.Length);
		return new BigNumber(result);
	}

	public Pkcs1Padding() {
	}
}
