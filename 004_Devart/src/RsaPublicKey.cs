/*
 * Verifies RSA signatures by raising them to the public exponent modulo n. It then either compares
 * the raw result with the data, or strips type-1 padding and matches a SHA-1 DigestInfo. Every
 * failure throws SignatureException.
 */
using System;
using System.Runtime.CompilerServices;
using Devart.Cryptography.PKI;

internal class RsaPublicKey : PublicKeyBase, IKeyEncodable {
	internal BigNumber publicExponent;

	internal BigNumber modulus;

	public RsaPublicKey(BigNumber publicExponent, BigNumber modulus) {
		this.publicExponent = publicExponent;
		this.modulus = modulus;
	}

	[SpecialName]
	public override PublicKeyAlgorithm Algorithm() {
		return PublicKeyAlgorithm.RSA;
	}

	[SpecialName]
	public BigNumber PublicExponent() {
		return this.publicExponent;
	}

	[SpecialName]
	public BigNumber Modulus() {
		return this.modulus;
	}

	public void Verify(byte[] signature, byte[] data) {
		if (BigNumber.NotEquals(this.ApplyPublicKey(signature), new BigNumber(data))) {
			throw new SignatureException("Failed to verify");
		}
	}

	private BigNumber ApplyPublicKey(byte[] signature) {
		return new BigNumber(signature).ModPow(this.publicExponent, this.modulus);
	}

	public void VerifyPkcs1(byte[] signature, byte[] hash) {
		byte[] decoded = Pkcs1Padding.Unpad(this.ApplyPublicKey(signature), 1).ToByteArray();
		// Any length other than prefix plus hash is rejected, not only a short one.
		if (decoded.Length != Pkcs1Constants.Sha1DigestInfoPrefix.Length + hash.Length) {
			throw new SignatureException("result is too short");
		}
		byte[] expected = new byte[decoded.Length];
		Buffer.BlockCopy(Pkcs1Constants.Sha1DigestInfoPrefix, 0, expected, 0, Pkcs1Constants.Sha1DigestInfoPrefix.Length);
		Buffer.BlockCopy(hash, 0, expected, Pkcs1Constants.Sha1DigestInfoPrefix.Length, hash.Length);
		// Any nonzero result from the comparer rejects the signature.
		if (ConstantTimeComparer.Compare(expected, decoded) != 0) {
			throw new SignatureException("failed to verify");
		}
	}

	public override void WriteTo(IKeyWriter writer) {
		// The exponent is written before the modulus, so readers must take them in that order.
		writer.WriteMpInt(this.publicExponent);
		writer.WriteMpInt(this.modulus);
	}
}
