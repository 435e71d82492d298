/*
 * Checks Ed25519 signatures against a 32-byte encoded key, and also runs X25519 with that key.
 * Verify returns normally on success and throws SignatureException on every rejection, including a
 * key that fails to decode.
 */
using System;
using System.Runtime.CompilerServices;
using Devart.Cryptography.PKI;

internal class Ed25519PublicKey : PublicKeyBase, IKeyEncodable {
	private byte[] keyBytes;

	private CurveProvider curve = CurveFactory.GetCurve("Ed25519");

	public Ed25519PublicKey(byte[] publicKeyBytes) {
		if (publicKeyBytes.Length != 32) {
			throw new System.Exception("Invalid public key.");
		} else {
			this.keyBytes = publicKeyBytes;
		}
	}

	[SpecialName]
	public override PublicKeyAlgorithm Algorithm() {
		return PublicKeyAlgorithm.ED25519;
	}

	[SpecialName]
	public byte[] PublicKeyBytes() {
		return this.keyBytes;
	}

	public void Verify(byte[] signature, byte[] data) {
		if (signature.Length != 64) {
			throw new SignatureException("Failed to verify: bad signature length.");
		} else {
			// Rejects an s whose top three bits are set, meaning any s of 2^253 or more.
			if ((signature[63] & 224) != 0) {
				throw new SignatureException("Failed to verify: invalid signature.");
			} else {
				PointTable point;
				try {
					// Decoding the key negated lets the combined multiply-and-add produce a point
					// that can be compared with R directly.
					point = this.curve.GetContext().DecodeNegatedPoint(this.keyBytes, true);
				} catch (System.Exception ex) {
					throw new SignatureException("Failed to verify: " + ex.Message);
				}
				byte[] encodedR = new byte[32];
				byte[] s = new byte[32];
				Buffer.BlockCopy(signature, 0, encodedR, 0, 32);
				Buffer.BlockCopy(signature, 32, s, 0, 32);
				// The challenge input is R || public key || data, the same layout that
				// Ed25519PrivateKey.Sign hashes.
				byte[] buffer = new byte[data.Length + signature.Length];
				Buffer.BlockCopy(signature, 0, buffer, 0, 32);
				Buffer.BlockCopy(this.keyBytes, 0, buffer, 32, 32);
				Buffer.BlockCopy(data, 0, buffer, 64, data.Length);
				byte[] challenge = null;
				using (System.Security.Cryptography.SHA512 sha = System.Security.Cryptography.SHA512.Create()) {
					challenge = sha.ComputeHash(buffer);
				}
				challenge = this.curve.GetScalars().Reduce(challenge);
				byte[] computedR = this.curve.GetBasePoint().MultiplyAndAdd(point, challenge, s).Encode();
				// ConstantTimeEquals returns 1 only on a match; any other value rejects.
				if (ByteUtilities.ConstantTimeEquals(encodedR, computedR) != 1) {
					throw new SignatureException("Failed to verify");
				}
			}
		}
	}

	public override void WriteTo(IKeyWriter writer) {
		writer.WriteBlob(this.keyBytes);
	}

	public byte[] ComputeSharedSecret(byte[] scalar) {
		return this.curve.GetScalars().X25519(scalar, this.keyBytes);
	}
}
