using System;
using System.Runtime.CompilerServices;
using Devart.Cryptography.PKI;

internal class RsaPrivateKey : PrivateKeyBase, ISigner, IKeyEncodable {
	private RsaPublicKey publicKey;

	private BigNumber privateExponent;

	private BigNumber inverseQ;

	private BigNumber primeP;

	private BigNumber primeQ;

	public RsaPrivateKey(BigNumber modulus, BigNumber privateExponent, BigNumber exponent, BigNumber inverseQ, BigNumber primeP, BigNumber primeQ) {
		this.publicKey = new RsaPublicKey(modulus, exponent);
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
		return this.CrtModPow(new BigNumber(data), exponentP, exponentQ).k();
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
		int blockLength = (this.publicKey.exponent.f() + 7) / 8;
		padded = Pkcs1Padding.PadFixed(padded, blockLength);
		return this.Sign(padded.k());
	}

	private BigNumber CrtModPow(BigNumber input, BigNumber exponentP, BigNumber exponentQ) {
		BigNumber resultP = BigNumber.g(input, this.primeP).r(exponentP, this.primeP);
		BigNumber resultQ = BigNumber.g(input, this.primeQ).r(exponentQ, this.primeQ);
		if (BigNumber.n(resultP, resultQ)) {
			return resultP;
		}
		BigNumber h = BigNumber.g(BigNumber.p(resultQ, resultP), this.primeQ);
		if (h.b()) {
			h = BigNumber.q(h, this.primeQ);
		}
		h = BigNumber.g(BigNumber.o(h, this.inverseQ), this.primeQ);
		return BigNumber.q(BigNumber.o(h, this.primeP), resultP);
	}

	[SpecialName]
	public override PublicKeyBase PublicKey() {
		return this.publicKey;
	}

	private static BigNumber CrtExponent(BigNumber exponent, BigNumber prime) {
		BigNumber primeMinusOne = BigNumber.p(prime, new BigNumber(1L));
		return BigNumber.g(exponent, primeMinusOne);
	}

	public System.Security.Cryptography.RSAParameters ToRsaParameters() {
		System.Security.Cryptography.RSAParameters result = default(System.Security.Cryptography.RSAParameters);
		result.D = this.privateExponent.k();
		result.Exponent = this.publicKey.Modulus().k();
		result.Modulus = this.publicKey.Exponent().k();
		result.P = this.primeP.k();
		result.Q = this.primeQ.k();
		BigNumber exponentP = CrtExponent(this.privateExponent, this.primeP);
		BigNumber exponentQ = CrtExponent(this.privateExponent, this.primeQ);
		result.DP = exponentP.k();
		result.DQ = exponentQ.k();
		result.InverseQ = this.inverseQ.k();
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
			p = BigNumber.b(bits / 2, 64, random);
			q = BigNumber.b(bits - bits / 2, 64, random);
			if (!BigNumber.n(p, BigNumber.b(0))) {
				if (BigNumber.k(q, p)) {
					temp = q;
					q = p;
					p = temp;
				}
				temp = p.j(q);
				if (!BigNumber.m(temp, one)) {
					BigNumber pMinusOne = BigNumber.p(p, one);
					qMinusOne = BigNumber.p(q, one);
					phi = BigNumber.o(pMinusOne, qMinusOne);
					gcdOfPhi = pMinusOne.j(qMinusOne);
					BigNumber.h(phi, gcdOfPhi);
					publicExponent = BigNumber.c(one, 5);
					publicExponent = BigNumber.p(publicExponent, one);
					do {
						publicExponent = BigNumber.q(publicExponent, BigNumber.q(one, one));
						temp = publicExponent.j(phi);
					}
					while (BigNumber.m(temp, one));
					privateExponent = publicExponent.k(phi);
					modulus = BigNumber.o(p, q);
					coefficient = p.k(q);
					done = true;
				}
			}
		}
		return new RsaPrivateKey(publicExponent, privateExponent, modulus, coefficient, p, q);
	}
}
