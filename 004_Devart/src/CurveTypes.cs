using System;
using System.Collections.Generic;
using System.Numerics;

/// <summary>
/// Named curve parameters (Ed25519 only): the curve, its scalar operations and its base point.
/// </summary>
internal static class CurveFactory
{
	private static readonly Dictionary<string, CurveProvider> curves = new Dictionary<string, CurveProvider>();

	public static CurveProvider GetCurve(string name)
	{
		lock (curves)
		{
			CurveProvider provider;
			if (!curves.TryGetValue(name, out provider))
			{
				if (name != "Ed25519")
					throw new NotSupportedException("Unknown curve " + name);
				provider = new CurveProvider();
				curves.Add(name, provider);
			}
			return provider;
		}
	}
}

/// <summary>
/// Ed25519 (RFC 8032): b() the curve, d() the scalar operations, e() the base point.
/// </summary>
internal class CurveProvider
{
	private readonly CurveContext context;
	private readonly ScalarReducer scalars = new ScalarReducer();
	private readonly PointTable basePoint;

	public CurveProvider()
	{
		CurveDomain field = new CurveDomain(new LittleEndianEncoding());
		// d = -121665/121666 and sqrt(-1), little-endian
		context = new CurveContext(field,
			ByteUtilities.FromHex("a3785913ca4deb75abd841414d0a700098e879777940c78c73fe6f2bee6c0352"),
			field.Decode(ByteUtilities.FromHex("b0a00e4a271beec478e42fad0618432fa7d7fb3d99004d2b0bdfc14f8024832b")));
		basePoint = new PointTable(context, ByteUtilities.FromHex("5866666666666666666666666666666666666666666666666666666666666666"), false);
	}

	public CurveContext GetContext()
	{
		return context;
	}

	public ScalarReducer GetScalars()
	{
		return scalars;
	}

	public PointTable GetBasePoint()
	{
		return basePoint;
	}
}

/// <summary>
/// The field GF(2^255 - 19); a is 0 and b is 1.
/// </summary>
internal class CurveDomain
{
	internal static readonly BigInteger P = BigInteger.Pow(2, 255) - 19;

	internal readonly EncodingBase Encoding;
	public readonly CurvePoint Zero;
	public readonly CurvePoint One;

	public CurveDomain(EncodingBase encoding)
	{
		Encoding = encoding;
		encoding.Initialize(this);
		Zero = new CurvePoint(this, BigInteger.Zero);
		One = new CurvePoint(this, BigInteger.One);
	}

	/// <summary>Decodes a field element.</summary>
	public CurvePoint Decode(byte[] bytes)
	{
		return Encoding.Decode(bytes);
	}
}

/// <summary>
/// Field elements as 32 little-endian bytes; the top bit is ignored on decoding.
/// </summary>
internal class LittleEndianEncoding : EncodingBase
{
	public override byte[] Encode(CurvePoint point)
	{
		byte[] le = point.Value.ToByteArray();
		byte[] result = new byte[32];
		Buffer.BlockCopy(le, 0, result, 0, Math.Min(32, le.Length));
		return result;
	}

	public override CurvePoint Decode(byte[] data)
	{
		byte[] le = new byte[33];
		Buffer.BlockCopy(data, 0, le, 0, 32);
		le[31] &= 0x7f;
		return new CurvePoint(curve, new BigInteger(le) % CurveDomain.P);
	}

	public override bool IsValid(CurvePoint point)
	{
		return point.Value.Sign >= 0 && point.Value < CurveDomain.P;
	}
}

/// <summary>
/// An element of the field of CurveDomain.
/// </summary>
internal class CurvePoint
{
	private readonly CurveDomain domain;
	internal readonly BigInteger Value;

	internal CurvePoint(CurveDomain domain, BigInteger value)
	{
		this.domain = domain;
		value %= CurveDomain.P;
		Value = value.Sign < 0 ? value + CurveDomain.P : value;
	}

	/// <summary>Sum.</summary>
	public CurvePoint Add(CurvePoint other)
	{
		return new CurvePoint(domain, Value + other.Value);
	}

	internal CurvePoint Sub(CurvePoint other)
	{
		return new CurvePoint(domain, Value - other.Value);
	}

	internal CurvePoint Mul(CurvePoint other)
	{
		return new CurvePoint(domain, Value * other.Value);
	}

	internal CurvePoint Pow(BigInteger exponent)
	{
		return new CurvePoint(domain, BigInteger.ModPow(Value, exponent, CurveDomain.P));
	}

	internal CurvePoint Invert()
	{
		return Pow(CurveDomain.P - 2);
	}

	internal CurvePoint Negate()
	{
		return new CurvePoint(domain, -Value);
	}

	internal bool IsNegative
	{
		get { return !Value.IsEven; }
	}

	public override bool Equals(object obj)
	{
		CurvePoint other = obj as CurvePoint;
		return other != null && other.Value == Value;
	}

	public override int GetHashCode()
	{
		return Value.GetHashCode();
	}
}

/// <summary>
/// A point of the curve in extended coordinates (RFC 8032, 5.1.4); the representation names the form
/// it was made in.
/// </summary>
internal class PointTable
{
	internal enum Representation
	{
		P2,
		P3,
		PRECOMP,
	}

	private readonly CurveContext context;
	private readonly CurvePoint x, y, z, t;
	private readonly Representation form;

	private PointTable(CurveContext context, Representation form, CurvePoint x, CurvePoint y, CurvePoint z, CurvePoint t)
	{
		this.context = context;
		this.form = form;
		this.x = x;
		this.y = y;
		this.z = z;
		this.t = t;
	}

	/// <summary>Decodes an encoded point (RFC 8032, 5.1.3), negated when negate is set.</summary>
	public PointTable(CurveContext context, byte[] data, bool negate)
	{
		CurveDomain field = context.Curve();
		CurvePoint py = field.Decode(data);
		bool xNegative = (data[31] & 0x80) != 0;
		CurvePoint one = field.One;
		CurvePoint yy = py.Mul(py);
		CurvePoint u = yy.Sub(one);
		CurvePoint v = context.EdwardsD().Mul(yy).Add(one);
		CurvePoint v3 = v.Mul(v).Mul(v);
		CurvePoint px = u.Mul(v3).Mul(u.Mul(v3).Mul(v3).Mul(v).Pow((CurveDomain.P - 5) / 8));
		CurvePoint check = v.Mul(px).Mul(px);
		if (!check.Equals(u))
		{
			if (!check.Equals(u.Negate()))
				throw new ArgumentException("Invalid point.");
			px = px.Mul(context.SqrtMinusOne());
		}
		if (px.Value.IsZero && xNegative)
			throw new ArgumentException("Invalid point.");
		if (px.IsNegative != xNegative)
			px = px.Negate();
		if (negate)
			px = px.Negate();
		this.context = context;
		form = Representation.P3;
		x = px;
		y = py;
		z = one;
		t = px.Mul(py);
	}

	/// <summary>A projective point (X:Y:Z).</summary>
	public static PointTable FromProjective(CurveContext context, CurvePoint x, CurvePoint y, CurvePoint z)
	{
		CurvePoint zInv = z.Invert();
		return new PointTable(context, Representation.P2, x, y, z, x.Mul(y).Mul(zInv));
	}

	/// <summary>An extended point (X:Y:Z:T).</summary>
	public static PointTable FromExtended(CurveContext context, CurvePoint x, CurvePoint y, CurvePoint z, CurvePoint t)
	{
		return new PointTable(context, Representation.P3, x, y, z, t);
	}

	/// <summary>A point given as (y+x, y-x, 2dxy).</summary>
	public static PointTable FromPrecomputed(CurveContext context, CurvePoint yPlusX, CurvePoint yMinusX, CurvePoint xy2d)
	{
		CurvePoint half = new CurvePoint(context.Curve(), (CurveDomain.P + 1) / 2);
		CurvePoint px = yPlusX.Sub(yMinusX).Mul(half);
		CurvePoint py = yPlusX.Add(yMinusX).Mul(half);
		return new PointTable(context, Representation.PRECOMP, px, py, context.Curve().One, px.Mul(py));
	}

	/// <summary>Prepares the point for scalar multiplication; multiples are computed as needed.</summary>
	public void Precompute(bool precompute)
	{
	}

	private PointTable Add(PointTable q)
	{
		CurvePoint a = y.Sub(x).Mul(q.y.Sub(q.x));
		CurvePoint b = y.Add(x).Mul(q.y.Add(q.x));
		CurvePoint c = t.Mul(context.DoubledEdwardsD()).Mul(q.t);
		CurvePoint d = z.Add(z).Mul(q.z);
		CurvePoint e = b.Sub(a), f = d.Sub(c), g = d.Add(c), h = b.Add(a);
		return new PointTable(context, Representation.P3, e.Mul(f), g.Mul(h), f.Mul(g), e.Mul(h));
	}

	private PointTable Multiply(byte[] scalar)
	{
		PointTable result = context.GetForm(Representation.P3);
		for (int i = 255; i >= 0; i--)
		{
			result = result.Add(result);
			if (((scalar[i >> 3] >> (i & 7)) & 1) != 0)
				result = result.Add(this);
		}
		return result;
	}

	/// <summary>[k]this, k a 32-byte little-endian scalar.</summary>
	public PointTable ScalarMultiply(byte[] k)
	{
		return Multiply(k);
	}

	/// <summary>[h]point + [s]this.</summary>
	public PointTable MultiplyAndAdd(PointTable point, byte[] h, byte[] s)
	{
		return point.Multiply(h).Add(Multiply(s));
	}

	/// <summary>The 32-byte encoding: y with the sign of x in the top bit.</summary>
	public byte[] Encode()
	{
		CurvePoint zInv = z.Invert();
		CurvePoint ax = x.Mul(zInv);
		byte[] result = context.Curve().Encoding.Encode(y.Mul(zInv));
		if (ax.IsNegative)
			result[31] |= 0x80;
		return result;
	}
}

/// <summary>
/// Arithmetic modulo the group order L, and X25519 (RFC 7748).
/// </summary>
internal class ScalarReducer
{
	private static readonly BigInteger L = BigInteger.Pow(2, 252) + BigInteger.Parse("27742317777372353535851937790883648493");

	private static BigInteger Read(byte[] bytes, int count)
	{
		byte[] le = new byte[count + 1];
		Buffer.BlockCopy(bytes, 0, le, 0, count);
		return new BigInteger(le);
	}

	private static byte[] Write(BigInteger value)
	{
		byte[] le = value.ToByteArray();
		byte[] result = new byte[32];
		Buffer.BlockCopy(le, 0, result, 0, Math.Min(32, le.Length));
		return result;
	}

	/// <summary>A 64-byte little-endian number mod L.</summary>
	public byte[] Reduce(byte[] h)
	{
		return Write(Read(h, h.Length) % L);
	}

	/// <summary>(a * b + c) mod L of the first 32 bytes of each.</summary>
	public byte[] MultiplyAdd(byte[] a, byte[] b, byte[] c)
	{
		return Write((Read(a, 32) * Read(b, 32) + Read(c, 32)) % L);
	}

	/// <summary>X25519: the scalar k times the Montgomery u-coordinate u.</summary>
	public byte[] X25519(byte[] k, byte[] u)
	{
		BigInteger p = CurveDomain.P;
		byte[] clamped = (byte[])k.Clone();
		clamped[0] &= 248;
		clamped[31] &= 127;
		clamped[31] |= 64;
		byte[] ub = (byte[])u.Clone();
		ub[31] &= 127;
		BigInteger x1 = Read(ub, 32) % p, x2 = 1, z2 = 0, x3 = x1, z3 = 1;
		int swap = 0;
		for (int i = 254; i >= 0; i--)
		{
			int bit = (clamped[i >> 3] >> (i & 7)) & 1;
			if ((swap ^ bit) != 0)
			{
				BigInteger tx = x2; x2 = x3; x3 = tx;
				BigInteger tz = z2; z2 = z3; z3 = tz;
			}
			swap = bit;
			BigInteger a = (x2 + z2) % p, aa = a * a % p, b = (x2 - z2 + p) % p, bb = b * b % p;
			BigInteger e = (aa - bb + p) % p, c = (x3 + z3) % p, d = (x3 - z3 + p) % p;
			BigInteger da = d * a % p, cb = c * b % p;
			x3 = BigInteger.Pow((da + cb) % p, 2) % p;
			z3 = x1 * BigInteger.Pow((da - cb + p) % p, 2) % p;
			x2 = aa * bb % p;
			z2 = e * ((aa + 121665 * e) % p) % p;
		}
		if (swap != 0)
		{
			x2 = x3;
			z2 = z3;
		}
		return Write(x2 * BigInteger.ModPow(z2, p - 2, p) % p);
	}
}

internal static class ByteUtilities
{
	/// <summary>Bytes of a hex string, in order.</summary>
	public static byte[] FromHex(string hex)
	{
		byte[] result = new byte[hex.Length / 2];
		for (int i = 0; i < result.Length; i++)
			result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
		return result;
	}

	/// <summary>Compares in constant time; 1 means equal.</summary>
	public static int ConstantTimeEquals(byte[] x, byte[] y)
	{
		if (x.Length != y.Length)
			return 0;
		int diff = 0;
		for (int i = 0; i < x.Length; i++)
			diff |= x[i] ^ y[i];
		return diff == 0 ? 1 : 0;
	}
}
