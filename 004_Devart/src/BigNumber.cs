using System;
using System.Numerics;

/// <summary>
/// Arbitrary precision integer of the key, signature and key exchange code, over System.Numerics.BigInteger.
/// Byte arrays are unsigned big-endian magnitudes.
/// </summary>
internal class BigNumber
{
	private BigInteger value;

	public BigNumber()
	{
	}

	public BigNumber(long value)
	{
		this.value = value;
	}

	public BigNumber(byte[] bytes)
	{
		value = FromUnsigned(bytes);
	}

	private BigNumber(BigInteger value)
	{
		this.value = value;
	}

	internal static BigInteger FromUnsigned(byte[] bytes)
	{
		byte[] le = new byte[bytes.Length + 1];
		for (int i = 0; i < bytes.Length; i++)
			le[i] = bytes[bytes.Length - 1 - i];
		return new BigInteger(le);
	}

	// operators: != == < >= % / * - + << |
	public static bool NotEquals(BigNumber a, BigNumber b) { return a.value != b.value; }
	public static bool AreEqual(BigNumber a, BigNumber b) { return a.value == b.value; }
	public static bool LessThan(BigNumber a, BigNumber b) { return a.value < b.value; }
	public static bool GreaterOrEqual(BigNumber a, BigNumber b) { return a.value >= b.value; }
	public static BigNumber Mod(BigNumber a, BigNumber b) { return new BigNumber(a.value % b.value); }
	public static BigNumber Divide(BigNumber a, BigNumber b) { return new BigNumber(a.value / b.value); }
	public static BigNumber Multiply(BigNumber a, BigNumber b) { return new BigNumber(a.value * b.value); }
	public static BigNumber Subtract(BigNumber a, BigNumber b) { return new BigNumber(a.value - b.value); }
	public static BigNumber Add(BigNumber a, BigNumber b) { return new BigNumber(a.value + b.value); }
	public static BigNumber ShiftLeft(BigNumber a, int shift) { return new BigNumber(a.value << shift); }
	public static BigNumber Or(BigNumber a, BigNumber b) { return new BigNumber(a.value | b.value); }

	/// <summary>The number with the given value.</summary>
	public static BigNumber FromInt32(int v) { return new BigNumber((long)v); }

	/// <summary>A random probable prime of the given bit length.</summary>
	public static BigNumber GenerateProbablePrime(int bits, int certainty, Random random)
	{
		byte[] bytes = new byte[(bits + 7) / 8];
		while (true)
		{
			random.NextBytes(bytes);
			BigInteger candidate = FromUnsigned(bytes) & ((BigInteger.One << bits) - 1);
			candidate |= (BigInteger.One << (bits - 1)) | BigInteger.One;
			BigNumber result = new BigNumber(candidate);
			if (result.IsProbablePrime(certainty))
				return result;
		}
	}

	/// <summary>this ^ exponent mod modulus.</summary>
	public BigNumber ModPow(BigNumber exponent, BigNumber modulus)
	{
		BigInteger v = value % modulus.value;
		if (v.Sign < 0)
			v += modulus.value;
		return new BigNumber(BigInteger.ModPow(v, exponent.value, modulus.value));
	}

	/// <summary>Unsigned big-endian bytes of the magnitude, without leading zeros.</summary>
	public byte[] ToByteArray()
	{
		byte[] le = BigInteger.Abs(value).ToByteArray();
		int len = le.Length;
		while (len > 1 && le[len - 1] == 0)
			len--;
		byte[] be = new byte[len];
		for (int i = 0; i < len; i++)
			be[i] = le[len - 1 - i];
		return be;
	}

	public byte[] GetBytes()
	{
		return ToByteArray();
	}

	/// <summary>Inverse of this modulo m.</summary>
	public BigNumber ModInverse(BigNumber m)
	{
		BigInteger a = value % m.value, mod = m.value, x0 = 0, x1 = 1;
		if (a.Sign < 0)
			a += mod;
		BigInteger b = mod;
		while (a > 1)
		{
			if (b.IsZero)
				throw new ArithmeticException("No inverse.");
			BigInteger q = a / b, t = b;
			b = a % b;
			a = t;
			t = x0;
			x0 = x1 - q * x0;
			x1 = t;
		}
		if (x1.Sign < 0)
			x1 += mod;
		return new BigNumber(x1);
	}

	/// <summary>Greatest common divisor.</summary>
	public BigNumber Gcd(BigNumber x)
	{
		return new BigNumber(BigInteger.GreatestCommonDivisor(value, x.value));
	}

	public long ToInt64()
	{
		return (long)value;
	}

	/// <summary>Bit length of the magnitude.</summary>
	public int BitLength()
	{
		BigInteger v = BigInteger.Abs(value);
		int bits = 0;
		while (v > 0)
		{
			v >>= 1;
			bits++;
		}
		return bits;
	}

	public int NumBits
	{
		get { return BitLength(); }
	}

	/// <summary>Whether the number is negative.</summary>
	public bool IsNegative()
	{
		return value.Sign < 0;
	}

	/// <summary>Miller-Rabin probable prime test with about certainty/2 rounds.</summary>
	public bool IsProbablePrime(int certainty)
	{
		BigInteger n = BigInteger.Abs(value);
		if (n < 2)
			return false;
		int[] small = { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37 };
		foreach (int sp in small)
		{
			if (n == sp)
				return true;
			if (n % sp == 0)
				return false;
		}
		BigInteger d = n - 1;
		int s = 0;
		while (d.IsEven)
		{
			d >>= 1;
			s++;
		}
		Random rnd = new Random();
		byte[] buf = new byte[n.ToByteArray().Length];
		for (int round = 0; round < Math.Max(1, certainty / 2); round++)
		{
			rnd.NextBytes(buf);
			BigInteger a = FromUnsigned(buf) % (n - 3) + 2;
			BigInteger x = BigInteger.ModPow(a, d, n);
			if (x == 1 || x == n - 1)
				continue;
			bool composite = true;
			for (int i = 1; i < s && composite; i++)
			{
				x = BigInteger.ModPow(x, 2, n);
				if (x == n - 1)
					composite = false;
			}
			if (composite)
				return false;
		}
		return true;
	}
}
