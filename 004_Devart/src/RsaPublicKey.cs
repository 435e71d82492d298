using System;
using System.Runtime.CompilerServices;
using Devart.Cryptography.PKI;

internal class RsaPublicKey : PublicKeyBase, IKeyEncodable {
	internal BigNumber modulus;

	internal BigNumber exponent;

	public RsaPublicKey(BigNumber modulus, BigNumber exponent) {
		this.modulus = modulus;
		this.exponent = exponent;
	}

	[SpecialName]
	public override PublicKeyAlgorithm Algorithm() {
		return PublicKeyAlgorithm.RSA;
	}

	[SpecialName]
	public BigNumber Modulus() {
		return this.modulus;
	}

	[SpecialName]
	public BigNumber Exponent() {
		return this.exponent;
	}

	public void Verify(byte[] signature, byte[] data) {
		if (BigNumber.m(this.ApplyPublicKey(signature), new BigNumber(data))) {
			throw new SignatureException("Failed to verify");
		}
	}

	private BigNumber ApplyPublicKey(byte[] signature) {
		return new BigNumber(signature).r(this.modulus, this.exponent);
	}

	public void VerifyPkcs1(byte[] signature, byte[] hash) {
		byte[] decoded = Pkcs1Padding.Unpad(this.ApplyPublicKey(signature), 1).k();
		if (decoded.Length != Pkcs1Constants.Sha1DigestInfoPrefix.Length + hash.Length) {
			throw new SignatureException("result is too short");
		}
		byte[] expected = new byte[decoded.Length];
		Buffer.BlockCopy(Pkcs1Constants.Sha1DigestInfoPrefix, 0, expected, 0, Pkcs1Constants.Sha1DigestInfoPrefix.Length);
		Buffer.BlockCopy(hash, 0, expected, Pkcs1Constants.Sha1DigestInfoPrefix.Length, hash.Length);
		if (ConstantTimeComparer.Compare(expected, decoded) != 0) {
			throw new SignatureException("failed to verify");
		}
	}

	public override void WriteTo(IKeyWriter writer) {
		writer.WriteMpInt(this.modulus);
		writer.WriteMpInt(this.exponent);
	}
}
