/*
 * Holds an RSA private key as d, p, q and a CRT coefficient, and produces raw and PKCS#1 SHA-1
 * signatures. Sign reduces d modulo p−1 and q−1, then CrtModPow combines the two half-size
 * exponentiations. SignPkcs1Sha1 pads a DigestInfo block to the modulus length before calling
 * Sign. Generate returns a key whose coefficient is p⁻¹ mod q, the value CrtModPow expects.
 */
using System;
using System.Runtime.CompilerServices;
using Devart.Cryptography.PKI;

internal class RsaPrivateKey : PrivateKeyBase, ISigner, IKeyEncodable {
	private RsaPublicKey publicKey;

	private BigNumber privateExponent;

	private BigNumber inverseQ;

	private BigNumber primeP;

	private BigNumber primeQ;

	public RsaPrivateKey(BigNumber publicExponent, BigNumber privateExponent, BigNumber modulus, BigNumber inverseQ, BigNumber primeP, BigNumber primeQ) {
		this.publicKey = new RsaPublicKey(publicExponent, modulus);
		this.privateExponent = privateExponent;
		this.inverseQ = inverseQ;
		this.primeP = primeP;
		this.primeQ = primeQ;
	}

	[SpecialName]
	public BigNumber PrivateExponent() {
		return this.privateExponent;
	}

	[SpecialName]
	public BigNumber InverseQ() {
		return this.inverseQ;
	}

	[SpecialName]
	public BigNumber PrimeP() {
		return this.primeP;
	}

	[SpecialName]
	public BigNumber PrimeQ() {
		return this.primeQ;
	}

	[SpecialName]
	public override PublicKeyAlgorithm Algorithm() {
		return PublicKeyAlgorithm.RSA;
	}

	public byte[] Sign(byte[] data) {
		BigNumber exponentP = CrtExponent(this.privateExponent, this.primeP);
		BigNumber exponentQ = CrtExponent(this.privateExponent, this.primeQ);
		return this.CrtModPow(new BigNumber(data), exponentP, exponentQ).ToByteArray();
	}

	public void Verify(byte[] signature, byte[] data) {
		this.publicKey.Verify(signature, data);
	}

	public byte[] SignPkcs1Sha1(byte[] data) {
		byte[] hash = new System.Security.Cryptography.SHA1CryptoServiceProvider().ComputeHash(data);
		byte[] digestInfo = new byte[hash.Length + Pkcs1Constants.Sha1DigestInfoPrefix.Length];
		System.Array.Copy(Pkcs1Constants.Sha1DigestInfoPrefix, 0, digestInfo, 0, Pkcs1Constants.Sha1DigestInfoPrefix.Length);
		System.Array.Copy(hash, 0, digestInfo, Pkcs1Constants.Sha1DigestInfoPrefix.Length, hash.Length);
		BigNumber padded = new BigNumber(digestInfo);
		// The modulus length in bytes, rounded up: a 1024-bit modulus gives 128 and a 1025-bit one
		// gives 129.
		int blockLength = (this.publicKey.modulus.BitLength() + 7) / 8;
		padded = Pkcs1Padding.PadFixed(padded, blockLength);
		return this.Sign(padded.ToByteArray());
	}

	private BigNumber CrtModPow(BigNumber input, BigNumber exponentP, BigNumber exponentQ) {
		BigNumber resultP = BigNumber.Mod(input, this.primeP).ModPow(exponentP, this.primeP);
		BigNumber resultQ = BigNumber.Mod(input, this.primeQ).ModPow(exponentQ, this.primeQ);
		// Equal residues mean the combination below would add zero, so the shared value is already
		// the result.
		if (BigNumber.AreEqual(resultP, resultQ)) {
			return resultP;
		}
		// Mod may return a negative value, so q is added back to keep h within 0..q−1.
		BigNumber h = BigNumber.Mod(BigNumber.Subtract(resultQ, resultP), this.primeQ);
		if (h.IsNegative()) {
			h = BigNumber.Add(h, this.primeQ);
		}
		// The result is m_p + p·((m_q−m_p)·inverseQ mod q). With p=3, q=5, inverseQ=2, m_p=2 and
		// m_q=4, h=4 and the result is 14, which is 2 mod 3 and 4 mod 5.
		h = BigNumber.Mod(BigNumber.Multiply(h, this.inverseQ), this.primeQ);
		return BigNumber.Add(BigNumber.Multiply(h, this.primeP), resultP);
	}

	[SpecialName]
	public override PublicKeyBase PublicKey() {
		return this.publicKey;
	}

	private static BigNumber CrtExponent(BigNumber exponent, BigNumber prime) {
		// Reducing d modulo p−1 leaves x^d mod p unchanged for any x not divisible by p.
		BigNumber primeMinusOne = BigNumber.Subtract(prime, new BigNumber(1L));
		return BigNumber.Mod(exponent, primeMinusOne);
	}

	public System.Security.Cryptography.RSAParameters ToRsaParameters() {
		System.Security.Cryptography.RSAParameters result = default(System.Security.Cryptography.RSAParameters);
		result.D = this.privateExponent.ToByteArray();
		result.Exponent = this.publicKey.PublicExponent().ToByteArray();
		result.Modulus = this.publicKey.Modulus().ToByteArray();
		result.P = this.primeP.ToByteArray();
		result.Q = this.primeQ.ToByteArray();
		BigNumber exponentP = CrtExponent(this.privateExponent, this.primeP);
		BigNumber exponentQ = CrtExponent(this.privateExponent, this.primeQ);
		result.DP = exponentP.ToByteArray();
		result.DQ = exponentQ.ToByteArray();
		result.InverseQ = this.inverseQ.ToByteArray();
		return result;
	}

	public static RsaPrivateKey Generate(int bits, System.Random random) {
		BigNumber one = new BigNumber(1L);
		BigNumber p = null;
		BigNumber q = null;
		BigNumber temp = null;
		BigNumber qMinusOne = null;
		BigNumber phi = null;
		BigNumber gcdOfPhi = null;
		BigNumber publicExponent = null;
		BigNumber privateExponent = null;
		BigNumber coefficient = null;
		BigNumber modulus = null;
		bool done = false;
		while (!done) {
			p = BigNumber.GenerateProbablePrime(bits / 2, 64, random);
			// For odd sizes q gets the extra bit, so 1025 bits gives a 512-bit p and a 513-bit q.
			q = BigNumber.GenerateProbablePrime(bits - bits / 2, 64, random);
			if (!BigNumber.AreEqual(p, BigNumber.FromInt32(0))) {
				// The swap keeps p below q, so the coefficient is the inverse of the smaller
				// prime.
				if (BigNumber.LessThan(q, p)) {
					temp = q;
					q = p;
					p = temp;
				}
				temp = p.Gcd(q);
				// Only a gcd of exactly 1 proceeds; otherwise both primes are drawn again.
				if (!BigNumber.NotEquals(temp, one)) {
					BigNumber pMinusOne = BigNumber.Subtract(p, one);
					qMinusOne = BigNumber.Subtract(q, one);
					phi = BigNumber.Multiply(pMinusOne, qMinusOne);
					gcdOfPhi = pMinusOne.Gcd(qMinusOne);
					BigNumber.Divide(phi, gcdOfPhi);
					// Starts at 2^5−1 = 31, and the loop adds 2 before testing, so the candidates
					// are 33, 35, 37 and so on until one is coprime to phi.
					publicExponent = BigNumber.ShiftLeft(one, 5);
					publicExponent = BigNumber.Subtract(publicExponent, one);
					do {
						publicExponent = BigNumber.Add(publicExponent, BigNumber.Add(one, one));
						temp = publicExponent.Gcd(phi);
					}
					while (BigNumber.NotEquals(temp, one));
					privateExponent = publicExponent.ModInverse(phi);
					modulus = BigNumber.Multiply(p, q);
					// Stored as inverseQ and used as p⁻¹ mod q in CrtModPow.
					coefficient = p.ModInverse(q);
					done = true;
				}
			}
		}
		return new RsaPrivateKey(publicExponent, privateExponent, modulus, coefficient, p, q);
	}
}
