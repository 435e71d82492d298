/*
 * Holds a DSA private value with its public parameters. It signs a hash into a fixed-width r and s
 * pair, hands verification to those parameters and generates new key pairs. Key generation runs in
 * a set order: GeneratePrimes yields the prime and the subPrime, FindGenerator derives the
 * generator from both, then the private value x is drawn from random and the public value is
 * computed from it.
 */
using System;
using Devart.Cryptography.PKI;

internal class DsaPrivateKey : PrivateKeyBase, ISigner, IKeyEncodable
{
	private DsaKeyParameters parameters;
	private BigNumber privateValue;

	public DsaPrivateKey(BigNumber prime, BigNumber generator, BigNumber subPrime, BigNumber publicKey, BigNumber privateValue)
	{
		// The public values are kept as one DsaKeyParameters, so Parameters() and Verify use the
		// same object.
		this.parameters = new DsaKeyParameters(prime, generator, subPrime, publicKey);
		this.privateValue = privateValue;
	}

	public override PublicKeyAlgorithm Algorithm()
	{
		return PublicKeyAlgorithm.DSA;
	}

	public override PublicKeyBase Parameters()
	{
		return this.parameters;
	}

	public BigNumber PrivateValue()
	{
		return this.privateValue;
	}

	public byte[] Sign(byte[] hash)
	{
		BigNumber one = new BigNumber(1L);
		BigNumber nonce;
		// Draws nonces until BigNumber.k(nonce, one) is false. The byte count asked of
		// ConstantTimeComparer.a is subPrime.f() plus 7, divided by 8, plus 8.
		do
		{
			nonce = BigNumber.g(new BigNumber(ConstantTimeComparer.a((int)((this.parameters.subPrime.f() + 7) / 8) + 8)), this.parameters.subPrime);
		}
		while (BigNumber.k(nonce, one));
		BigNumber r = BigNumber.g(this.parameters.generator.r(nonce, this.parameters.prime), this.parameters.subPrime);
		BigNumber s = BigNumber.g(BigNumber.o(nonce.k(this.parameters.subPrime), BigNumber.q(new BigNumber(hash), BigNumber.o(this.privateValue, r))), this.parameters.subPrime);
		// The output is twice the hash length, with r right-aligned in the first half and s in the
		// second. With a 20-byte hash and a 19-byte r, r starts at offset 1 and byte 0 stays zero.
		// An r or s longer than the hash gives a negative offset, and Array.Copy throws.
		byte[] array = new byte[hash.Length * 2];
		byte[] array2 = r.k();
		byte[] array3 = s.k();
		Array.Copy(array2, 0, array, hash.Length - array2.Length, array2.Length);
		Array.Copy(array3, 0, array, hash.Length * 2 - array3.Length, array3.Length);
		return array;
	}

	public void Verify(byte[] signature, byte[] hash)
	{
		this.parameters.Verify(signature, hash);
	}

	public static DsaPrivateKey GenerateKeyPair(int bits, Random random)
	{
		BigNumber one = new BigNumber(1L);
		// The subPrime size is fixed at 160 whatever bits is; the prime comes back first and the
		// subPrime second.
		BigNumber[] array = DsaPrivateKey.GeneratePrimes((uint)bits, 160, random);
		BigNumber p = array[0];
		BigNumber q = array[1];
		BigNumber generator = DsaPrivateKey.FindGenerator(q, p, random);
		BigNumber x;
		// x is drawn again while BigNumber.k(x, one) or BigNumber.l(x, q) holds, so it is kept
		// only once both are false.
		do
		{
			x = new BigNumber();
			x.b(q.f(), random);
		}
		while (BigNumber.k(x, one) || BigNumber.l(x, q));
		BigNumber y = generator.r(x, p);
		return new DsaPrivateKey(p, generator, q, y, x);
	}

	private static BigNumber[] GeneratePrimes(uint bits, int subPrimeBits, Random random)
	{
		BigNumber one = new BigNumber(1L);
		PrimeSieve sieve = new PrimeSieve(16000);
		uint count = sieve.a() - 1u;
		BigNumber prime = null;
		BigNumber subPrime = null;
		subPrime = BigNumber.b(subPrimeBits, 20, random);
		long[] smallPrimes = new long[(int)count];
		long[] steps = new long[(int)count];
		long[] residues = new long[(int)count];
		int i = 0;
		// Fills smallPrimes by walking the sieve from 2 until sieve.a(value) returns 0. The arrays
		// are sized from sieve.a() - 1, so that count must cover every value the walk yields.
		int value = 2;
		while (value != 0)
		{
			smallPrimes[i] = (long)value;
			value = sieve.a(value);
			i++;
		}
		for (i = 0; i < (long)((ulong)count); i++)
		{
			// steps[i] is BigNumber.g(subPrime, smallPrimes[i]).j() doubled and reduced with % by
			// smallPrimes[i]. It is what residues[i] grows by for each next offset i.
			steps[i] = BigNumber.g(subPrime, new BigNumber(smallPrimes[i])).j() * 2L % smallPrimes[i];
		}
		BigNumber candidate;
		while (true)
		{
			candidate = new BigNumber();
			candidate.b((int)bits, random);
			candidate.c(bits - 1u);
			BigNumber step = BigNumber.c(subPrime, 1);
			BigNumber temp = BigNumber.g(candidate, step);
			candidate = BigNumber.p(candidate, temp);
			candidate = BigNumber.q(candidate, one);
			// A candidate that fails the f() check against bits - 1 is dropped, and a fresh one is
			// drawn.
			if (candidate.f() > (long)((ulong)(bits - 1u)))
			{
				for (int j = 0; j < (long)((ulong)count); j++)
				{
					residues[j] = BigNumber.g(candidate, new BigNumber(smallPrimes[j])).j();
				}
				step = BigNumber.c(subPrime, 1);
				for (i = 0; i < 16777216; i++)
				{
					bool passed = true;
					int n = 1;
					// Starts at n = 1, so smallPrimes[0], the value 2, is skipped. It does not
					// stop at the first zero residue, because every residue must be advanced by
					// its step before the next offset.
					while (n < (long)((ulong)count))
					{
						long smallPrime = smallPrimes[n];
						long residue = residues[n];
						// Each step is below its prime because it comes from %. So one subtraction
						// brings back into range a residue that was below its prime before the
						// step was added.
						if (residue >= smallPrime)
						{
							residue -= smallPrime;
						}
						if (residue == 0L)
						{
							passed = false;
						}
						residues[n] = residue + steps[n];
						n++;
					}
					if (passed)
					{
						temp = BigNumber.o(step, new BigNumber((long)i));
						prime = BigNumber.q(candidate, temp);
						if (prime.f() <= (long)((ulong)bits) && prime.h(20))
						{
							break;
						}
					}
				}
				// i reaches 16777216 only when no offset was accepted, and then a new candidate is
				// drawn; otherwise the outer loop ends with prime set.
				if (i < 16777216)
				{
					break;
				}
			}
		}
		return new BigNumber[]
		{
			prime,
			subPrime
		};
	}

	private static BigNumber FindGenerator(BigNumber subPrime, BigNumber prime, Random random)
	{
		BigNumber one = new BigNumber(1L);
		BigNumber value = BigNumber.p(prime, new BigNumber(1L));
		BigNumber exponent = BigNumber.g(value, subPrime);
		// Returns null when exponent.j() is non-zero, before any random draw.
		if (exponent.j() != 0L)
		{
			return null;
		}
		exponent = BigNumber.h(value, subPrime);
		BigNumber generator;
		// Draws again until BigNumber.m(generator, one) is false. It then returns null if
		// BigNumber.m(generator.r(subPrime, prime), one) holds.
		do
		{
			generator = new BigNumber();
			generator.b(prime.f(), random);
			generator = BigNumber.g(generator, prime);
			generator = generator.r(exponent, prime);
		}
		while (!BigNumber.m(generator, one));
		value = generator.r(subPrime, prime);
		if (BigNumber.m(value, one))
		{
			return null;
		}
		return generator;
	}
}
