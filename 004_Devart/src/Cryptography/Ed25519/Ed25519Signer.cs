/*
 * Signs data with Ed25519 from a 32-byte private seed and holds the matching public key. Each
 * constructor derives the public key from the seed through ComputePublicKey, and the two-key form
 * also requires the supplied public key to equal that derivation, compared in constant time. Sign
 * hashes the seed with SHA-512 and clamps it into a scalar. It then reuses one buffer for both the
 * nonce hash and the challenge hash, and combines the results through the curve's scalar math. The
 * curve object created per instance supplies the base point and scalar arithmetic to both
 * derivation and signing.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using E1mt0romiGKPFEjceqQ;
using Ebm1AR5RVG2Q9QZK7lF;
using FBZoqCobhedL8lsVRkE;
using GXIF9hofcNWHc5xgTHR;
using hbce2coKZlkZN6qElnV;
using HHXRom5sKi8XGR83DVD;
using I7G54Y5ySFuCqg8qvXO;
using MY5XOBok5C1vAFwm6BU;
using nTds68o3AKStcNKlV4j;
using YmhB7QoxG8R4eNCSieg;
using Ymynyi55xFDZSi3wwnL;

namespace Cryptography.Ed25519
{
    internal class Ed25519Signer : AsymmetricKeyBase,
        ISigner,
        IKeyPair
    {
        /// <summary>
        /// Public key returned by GetPublicKey and mixed into every challenge hash in Sign.
        /// </summary>
        private EdPublicKey _verification;
        /// <summary>
        /// The caller's seed array itself, stored without copying, so later changes to that array
        /// alter signing; GetPrivateKeySeed returns the same reference.
        /// </summary>
        private byte[] _secret;
        private CurveAlgorithm _signing = CurveFactory.Create("Ed25519");

        // Constructors

        public Ed25519Signer(byte[] secret, byte[] pub, bool strict = true)
        {
            if (secret == null || secret.Length != 32) throw new Exception("Invalid private key.");
            // Verify rederives the public key from the seed with the same strict setting, so the
            // supplied key must match the derived one byte for byte.
            if (pub == null || pub.Length != 32 || !Verify(pub, secret, strict)) throw new Exception("Invalid public key.");
            _verification = new EdPublicKey(pub);
            _secret = secret;
        }

        public Ed25519Signer(byte[] secret, bool strict = true)
        {
            if (secret.Length != 32) throw new Exception("Invalid private key.");
            _secret = secret;
            _verification = new EdPublicKey(ComputePublicKey(secret, strict));
        }

        // Methods

        public override AlgorithmKind GetKeyKind()
        {
            return AlgorithmKind.Ed25519;
        }

        public override IPublicKey GetPublicKey() => _verification;

        public byte[] GetPrivateKeySeed() => _secret;

        public byte[] Sign(byte[] data)
        {
            /*
                cf. RFC 8032 for unoptimized annotation

                hash = calculate_sha512(private_key)
                scalar = pruned_bytes(hash[:32])
                prefix = hash[32:]

                nonce = calculate_sha512(prefix || message)
                nonce %= base_point_order

                nonce_point = nonce * base_point
                encoded_nonce_point = encode_point(nonce_point)

                hram = calculate_sha512(encoded_nonce_point || public_key || message)
                hram %= base_point_order

                result = nonce + hram * scalar
                result %= base_point_order

                signature = encoded_nonce_point || encode_scalar(result)
             */
            using (var sha512 = SHA512.Create())
            {
                var scalarMath = _signing.GetScalarMath();
                var hash = sha512.ComputeHash(_secret);

                // Prune the hash.
                hash[0] &= 248;
                // Clearing the low three bits of byte 0 and the top bit, then setting bit 254, is
                // RFC 8032 clamping; a byte 31 of 0xFF becomes 0xFF & 63 = 0x3F, then 0x7F.
                hash[31] &= 63;
                hash[31] |= 64;

                var messageLength = data.Length;
                // Layout: bytes 32..63 hold the hash's upper half as prefix and bytes 64 onward
                // hold the message, so hashing from offset 32 yields SHA-512(prefix || message);
                // bytes 0..31 are filled later.
                var input = new byte[64 + messageLength];
                Buffer.BlockCopy(data, 0, input, 64, messageLength);
                Buffer.BlockCopy(hash, 32, input, 32, 32);

                var nonce = sha512.ComputeHash(input, 32, input.Length - 32);
                nonce = scalarMath.Mod(nonce);

                var encodedNoncePoint = _signing.GetBasePoint().Multiply(nonce).Encode();
                // Once the nonce exists the prefix is no longer needed, so the first 64 bytes are
                // overwritten to form R || A || message for the challenge hash without another
                // allocation.
                Buffer.BlockCopy(encodedNoncePoint, 0, input, 0, encodedNoncePoint.Length);
                Buffer.BlockCopy(_verification.ToBytes(), 0, input, 32, 32);

                var hram = sha512.ComputeHash(input);
                hram = scalarMath.Mod(hram);

                // Combines the reduced challenge, the clamped hash and the nonce into the 32-byte
                // S half through the curve's scalar math.
                var result = scalarMath.SignatureMultiply(hram, hash, nonce);

                // The signature is 64 bytes: R taken from the front of the buffer, then S.
                var signature = new byte[64];
                // R (32 bytes) + result (32 bytes)
                Buffer.BlockCopy(input, 0, signature, 0, 32); // R
                Buffer.BlockCopy(result, 0, signature, 32, 32);
                return signature;
            }
        }

        public void InitializeFrom(byte[] bytes, byte[] newBytes)
        {
            _verification.InitializeFrom(bytes, newBytes);
        }

        #region Private Methods

        /// <summary>
        /// With strict, the key is the base point times the clamped SHA-512 of the seed, the same
        /// scalar Sign uses; otherwise the seed goes unhashed and unclamped to MultiplyEncoded with
        /// a curve constant.
        /// </summary>
        private byte[] ComputePublicKey(byte[] secret, bool strict)
        {
            byte[] a;
            byte[] p;

            // cf. RFC 8032 for unoptimized annotation

            if (strict)
            {
                using (var sha512 = SHA512.Create())
                {
                    p = sha512.ComputeHash(secret);
                    p[0] &= 248;
                    p[31] &= 63;
                    p[31] |= 64;
                    a = _signing.GetBasePoint().Multiply(p).Encode();
                }
            }
            else
            {
                return _signing.GetScalarMath().MultiplyEncoded(secret, CurveConstants.B2E255);
            }

            return a;
        }

        private bool Verify(byte[] pub, byte[] secret, bool strict)
        {
            List<byte> result = new List<byte>(ComputePublicKey(secret, strict));
            if (pub.Length != result.Count) return false;
            // Lengths are checked first; ConstantTimeCompare reports a match as 1.
            return ByteComparer.ConstantTimeCompare(result.ToArray(), pub) == 1;
        }

        #endregion
    }
}
