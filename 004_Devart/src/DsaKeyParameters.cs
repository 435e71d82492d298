/*
 * Holds the four values of a DSA public key, writes them to an IKeyWriter and checks a signature
 * against a hash.
 */
using System;
using Devart.Cryptography.PKI;

internal class DsaKeyParameters : PublicKeyBase, IKeyEncodable
{
	internal BigNumber prime;
	internal BigNumber generator;
	internal BigNumber subPrime;
	internal BigNumber publicKey;

	public DsaKeyParameters(BigNumber prime, BigNumber generator, BigNumber subPrime, BigNumber publicKey)
	{
		this.prime = prime;
		this.generator = generator;
		this.subPrime = subPrime;
		this.publicKey = publicKey;
	}

	public override PublicKeyAlgorithm Algorithm()
	{
		return PublicKeyAlgorithm.DSA;
	}

	public BigNumber Prime()
	{
		return this.prime;
	}

	public BigNumber SubPrime()
	{
		return this.subPrime;
	}

	public BigNumber Generator()
	{
		return this.generator;
	}

	public BigNumber PublicValue()
	{
		return this.publicKey;
	}

	public override void WriteTo(IKeyWriter writer)
	{
		// The values are written in the order prime, subPrime, generator, public value, which
		// differs from the constructor's order; encoded data follows this order.
		writer.vd(this.prime);
		writer.vd(this.subPrime);
		writer.vd(this.generator);
		writer.vd(this.publicKey);
	}

	public void Verify(byte[] signature, byte[] hash)
	{
		// The signature is split into two equal halves, the first read as r and the second as s. A
		// 40-byte signature gives two 20-byte values; with an odd length the last byte is left
		// out.
		byte[] array = new byte[signature.Length / 2];
		byte[] array2 = new byte[signature.Length / 2];
		Array.Copy(signature, 0, array, 0, array.Length);
		Array.Copy(signature, array.Length, array2, 0, array2.Length);
		BigNumber r = new BigNumber(array);
		BigNumber s = new BigNumber(array2);
		BigNumber w = s.k(this.subPrime);
		BigNumber u1 = BigNumber.g(BigNumber.o(new BigNumber(hash), w), this.subPrime);
		BigNumber u2 = BigNumber.g(BigNumber.o(r, w), this.subPrime);
		// Throws SignatureException when BigNumber.m returns true for the value derived from
		// generator, publicKey, u1 and u2 together with the r taken from the signature. Otherwise
		// it returns normally, so success has no return value.
		if (BigNumber.m(BigNumber.g(BigNumber.g(BigNumber.o(this.generator.r(u1, this.prime), this.publicKey.r(u2, this.prime)), this.prime), this.subPrime), r))
		{
			throw new SignatureException("Failed to verify");
		}
	}
}
