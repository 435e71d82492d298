/*
 * Signs with an Ed25519 key held as a 32-byte seed, and keeps the matching public key for
 * verification. The public key is derived from the seed in one of two ways. With hashSeed, the
 * seed is hashed, clamped and multiplied by the base point. Without it, X25519 runs on the raw
 * bytes. Sign rebuilds the clamped scalar on every call, and Verify forwards to the public key.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Devart.Cryptography.PKI;

internal class Ed25519PrivateKey : PrivateKeyBase, ISigner, IKeyEncodable {
	private Ed25519PublicKey publicKey;
	private byte[] privateKey;

	private CurveProvider curve = CurveFactory.GetCurve("Ed25519");

	public Ed25519PrivateKey(byte[] privateKeyBytes, byte[] publicKeyBytes, bool hashSeed = true) {
		if (privateKeyBytes == null || privateKeyBytes.Length != 32) {
			throw new System.Exception("Invalid private key.");
		} else {
			// The supplied key must equal the one derived from the seed, compared in constant
			// time, so a mismatched pair is rejected here.
			if (publicKeyBytes == null || publicKeyBytes.Length != 32 || !this.IsMatchingPublicKey(publicKeyBytes, privateKeyBytes, hashSeed)) {
				throw new System.Exception("Invalid public key.");
			} else {
				this.publicKey = new Ed25519PublicKey(publicKeyBytes);
				this.privateKey = privateKeyBytes;
			}
		}
	}

	public Ed25519PrivateKey(byte[] privateKeyBytes, bool hashSeed = true) {
		if (privateKeyBytes.Length != 32) {
			throw new System.Exception("Invalid private key.");
		} else {
			this.privateKey = privateKeyBytes;
			this.publicKey = new Ed25519PublicKey(this.DerivePublicKey(privateKeyBytes, hashSeed));
		}
	}

	[SpecialName]
	public override PublicKeyAlgorithm Algorithm() {
		return PublicKeyAlgorithm.ED25519;
	}

	[SpecialName]
	public override PublicKeyBase PublicKey() {
		return this.publicKey;
	}

	[SpecialName]
	public byte[] PrivateKeyBytes() {
		return this.privateKey;
	}

	public byte[] Sign(byte[] message) {
		using (SHA512 sha = SHA512.Create()) {
			ScalarReducer reducer = this.curve.GetScalars();
			byte[] hash = sha.ComputeHash(this.privateKey);
			// Clamping clears the low three bits of byte 0, clears the top bit of byte 31 and sets
			// the bit below it. Bytes 0–31 are the secret scalar and bytes 32–63 the nonce prefix.
			hash[0] &= 248;
			hash[31] &= 63;
			hash[31] |= 64;
			int messageLength = message.Length;
			// One buffer serves both hashes. First, bytes 32–63 plus the message give prefix ||
			// message for the nonce. Then R and the public key overwrite bytes 0–63, giving R || A
			// || message for the challenge.
			byte[] buffer = new byte[64 + messageLength];
			Buffer.BlockCopy(message, 0, buffer, 64, messageLength);
			Buffer.BlockCopy(hash, 32, buffer, 32, 32);
			byte[] nonce = sha.ComputeHash(buffer, 32, buffer.Length - 32);
			nonce = reducer.Reduce(nonce);
			byte[] encodedR = this.curve.GetBasePoint().ScalarMultiply(nonce).Encode();
			Buffer.BlockCopy(encodedR, 0, buffer, 0, encodedR.Length);
			Buffer.BlockCopy(this.publicKey.PublicKeyBytes(), 0, buffer, 32, 32);
			byte[] challenge = sha.ComputeHash(buffer);
			challenge = reducer.Reduce(challenge);
			// s is computed by the reducer from the challenge, the clamped hash and the nonce. The
			// signature is R (buffer bytes 0–31) followed by s.
			byte[] s = reducer.MultiplyAdd(challenge, hash, nonce);
			byte[] signature = new byte[64];
			Buffer.BlockCopy(buffer, 0, signature, 0, 32);
			Buffer.BlockCopy(s, 0, signature, 32, 32);
			return signature;
		}
	}

	public void Verify(byte[] signature, byte[] data) {
		this.publicKey.Verify(signature, data);
	}

	private byte[] DerivePublicKey(byte[] privateKeyBytes, bool hashSeed) {
		byte[] result;
		if (hashSeed) {
			using (SHA512 sha = SHA512.Create()) {
				byte[] hash = sha.ComputeHash(privateKeyBytes);
				hash[0] &= 248;
				hash[31] &= 63;
				hash[31] |= 64;
				result = this.curve.GetBasePoint().ScalarMultiply(hash).Encode();
			}
		} else {
			result = this.curve.GetScalars().X25519(privateKeyBytes, EncodedConstants.Nine);
		}
		return result;
	}

	private bool IsMatchingPublicKey(byte[] publicKeyBytes, byte[] privateKeyBytes, bool hashSeed) {
		byte[] derived = this.DerivePublicKey(privateKeyBytes, hashSeed);
		return publicKeyBytes.Length == derived.Length && ByteUtilities.ConstantTimeEquals(derived, publicKeyBytes) == 1;
	}
}
