/*
 * Maps SSH cipher and MAC choices to configured .NET primitives, and to the sizes and wire names
 * the transport needs. CipherFactory turns a CipherAlgorithm and protocol version into a
 * SymmetricAlgorithm. It also reports key and block sizes in bytes and converts between the enum
 * and its text name in both directions. HmacFactory does the same for MAC algorithms, wrapping
 * each keyed hash in an HmacAdapter. Unsupported or unknown choices throw
 * CipherNotSupportedException; no method returns null for them.
 */
using System.Security.Cryptography;

internal class CipherFactory
{
    /// <summary>
    /// Without an IV, Ssh1 builds only 3DES, in ECB mode. Other versions build 3DES in CBC mode and
    /// keep whatever IV the provider already holds. Blowfish throws in both branches, as does any
    /// value not listed.
    /// </summary>
    public static SymmetricAlgorithm CreateCipher(SshVersion version, CipherAlgorithm encryption, byte[] key)
    {
        if (version == SshVersion.Ssh1)
        {
            switch (encryption)
            {
                case CipherAlgorithm.tripledes_cbc:
                    return new TripleDESCryptoServiceProvider
                           {
                               Key = key, Mode = CipherMode.ECB
                           };
                case CipherAlgorithm.blowfish_cbc:
                    throw new CipherNotSupportedException("blowfish-cbc is not supported"); // no Blowfish in the BCL
                default:
                    throw new CipherNotSupportedException("unknown algorithm " + encryption);
            }
        }
        switch (encryption)
        {
            case CipherAlgorithm.tripledes_cbc:
                return new TripleDESCryptoServiceProvider
                       {
                           Key = key, Mode = CipherMode.CBC
                       };
            case CipherAlgorithm.blowfish_cbc:
                throw new CipherNotSupportedException("blowfish-cbc is not supported"); // no Blowfish in the BCL
            default:
                throw new CipherNotSupportedException("unknown algorithm " + encryption);
        }
    }

    /// <summary>
    /// Ssh1 ignores IV and falls back to the three-argument overload, so the same ECB rules apply
    /// there.
    /// </summary>
    public static SymmetricAlgorithm CreateCipher(SshVersion version, CipherAlgorithm encryption,
        byte[] key, byte[] IV)
    {
        if (version == SshVersion.Ssh1)
        {
            return CreateCipher(version, encryption, key);
        }
        switch (encryption)
        {
            case CipherAlgorithm.tripledes_cbc:
                return new TripleDESCryptoServiceProvider
                       {
                           Key = key, IV = IV, Mode = CipherMode.CBC
                       };
            case CipherAlgorithm.blowfish_cbc:
                throw new CipherNotSupportedException("blowfish-cbc is not supported"); // no Blowfish in the BCL
            // AES CBC turns padding off, so callers must hand the transform whole 16-byte blocks.
            // The AES key size follows the length of key, which is why the three CBC cases differ
            // only in their enum value.
            case CipherAlgorithm.aes128_cbc:
                // aes
                SymmetricAlgorithm aesRequested128 = AesFactory.Create();
                aesRequested128.Key = key;
                aesRequested128.IV = IV;
                aesRequested128.Mode = CipherMode.CBC;
                aesRequested128.Padding = System.Security.Cryptography.PaddingMode.None;
                return aesRequested128;
            // Each CTR case wraps a fresh AES instance in CtrModeTransform with IV as the starting
            // counter. The key is assigned after construction through the object initializer.
            case CipherAlgorithm.aes128_ctr:
                return new CtrModeTransform(AesFactory.Create(), IV) {Key = key};
            case CipherAlgorithm.aes192_cbc:
                // aes
                SymmetricAlgorithm aesRequested192 = AesFactory.Create();
                aesRequested192.Key = key;
                aesRequested192.IV = IV;
                aesRequested192.Mode = CipherMode.CBC;
                aesRequested192.Padding = System.Security.Cryptography.PaddingMode.None;
                return aesRequested192;
            case CipherAlgorithm.aes192_ctr:
                return new CtrModeTransform(AesFactory.Create(), IV) {Key = key};
            case CipherAlgorithm.aes256_cbc:
                // aes
                SymmetricAlgorithm aesRequested256 = AesFactory.Create();
                aesRequested256.Key = key;
                aesRequested256.IV = IV;
                aesRequested256.Mode = CipherMode.CBC;
                aesRequested256.Padding = System.Security.Cryptography.PaddingMode.None;
                return aesRequested256;
            case CipherAlgorithm.aes256_ctr:
                return new CtrModeTransform(AesFactory.Create(), IV) {Key = key};
            default:
                throw new CipherNotSupportedException("unknown algorithm " + encryption);
        }
    }


    /// <summary>
    /// Key lengths are in bytes; for example, aes192_cbc and aes192_ctr both need 24. blowfish_cbc
    /// reports 16 even though CreateCipher refuses it.
    /// </summary>
    public static int GetKeySize(CipherAlgorithm encryption)
    {
        switch (encryption)
        {
            case CipherAlgorithm.tripledes_cbc:
                return 24;
            case CipherAlgorithm.blowfish_cbc:
                return 16;
            case CipherAlgorithm.aes128_cbc:
            case CipherAlgorithm.aes128_ctr:
                return 16;
            case CipherAlgorithm.aes192_cbc:
            case CipherAlgorithm.aes192_ctr:
                return 24;
            case CipherAlgorithm.aes256_cbc:
            case CipherAlgorithm.aes256_ctr:
                return 32;
            default:
                throw new CipherNotSupportedException("unknown algorithm " + encryption);
        }
    }

    /// <summary>
    /// Block sizes are in bytes: 8 for 3DES and Blowfish, and 16 for every AES variant whatever its
    /// key length.
    /// </summary>
    public static int GetBlockSize(CipherAlgorithm encryption)
    {
        switch (encryption)
        {
            case CipherAlgorithm.tripledes_cbc:
            case CipherAlgorithm.blowfish_cbc:
                return 8;
            case CipherAlgorithm.aes128_cbc:
            case CipherAlgorithm.aes128_ctr:
                return 16;
            case CipherAlgorithm.aes192_cbc:
            case CipherAlgorithm.aes192_ctr:
                return 16;
            case CipherAlgorithm.aes256_cbc:
            case CipherAlgorithm.aes256_ctr:
                return 16;
            default:
                throw new CipherNotSupportedException("unknown algorithm " + encryption);
        }
    }

    /// <summary>
    /// GetName and ParseAlgorithm are inverses over the same eight names, so a value round-trips:
    /// aes128_ctr becomes "aes128-ctr" and parses back to aes128_ctr.
    /// </summary>
    public static string GetName(CipherAlgorithm encryption)
    {
        switch (encryption)
        {
            case CipherAlgorithm.tripledes_cbc:
                return "3des-cbc";
            case CipherAlgorithm.blowfish_cbc:
                return "blowfish-cbc";
            case CipherAlgorithm.aes128_cbc:
                return "aes128-cbc";
            case CipherAlgorithm.aes128_ctr:
                return "aes128-ctr";
            case CipherAlgorithm.aes192_cbc:
                return "aes192-cbc";
            case CipherAlgorithm.aes192_ctr:
                return "aes192-ctr";
            case CipherAlgorithm.aes256_cbc:
                return "aes256-cbc";
            case CipherAlgorithm.aes256_ctr:
                return "aes256-ctr";
            default:
                throw new CipherNotSupportedException("unknown algorithm " + encryption);
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive. Any other text, including null, throws instead of
    /// returning a default.
    /// </summary>
    public static CipherAlgorithm ParseAlgorithm(string name)
    {
        if (name == "3des-cbc") return CipherAlgorithm.tripledes_cbc;
        if (name == "blowfish-cbc") return CipherAlgorithm.blowfish_cbc;
        if (name == "aes128-cbc") return CipherAlgorithm.aes128_cbc;
        if (name == "aes128-ctr") return CipherAlgorithm.aes128_ctr;
        if (name == "aes192-cbc") return CipherAlgorithm.aes192_cbc;
        if (name == "aes192-ctr") return CipherAlgorithm.aes192_ctr;
        if (name == "aes256-cbc") return CipherAlgorithm.aes256_cbc;
        if (name == "aes256-ctr") return CipherAlgorithm.aes256_ctr;
        throw new CipherNotSupportedException("Unknown algorithm " + name);
    }
}

internal class HmacFactory
{
    /// <summary>
    /// SHA-1 goes through KeyedHash over a SHA1CryptoServiceProvider, while SHA-256 and SHA-512 use
    /// the framework HMAC classes. Every result is wrapped in HmacAdapter, so callers see one Hmac
    /// type.
    /// </summary>
    public static Hmac CreateHmac(HmacAlgorithm hmac, byte[] key)
    {
        switch (hmac)
        {
            case HmacAlgorithm.hmac_sha1:
                return new HmacAdapter(new KeyedHash(new SHA1CryptoServiceProvider(), key));
            case HmacAlgorithm.hmac_sha256:
                return new HmacAdapter(new HMACSHA256(key));
            case HmacAlgorithm.hmac_sha512:
                return new HmacAdapter(new HMACSHA512(key));
            default:
                throw new CipherNotSupportedException("unknown hmac algorithm" + hmac);
        }
    }

    /// <summary>
    /// Returns the MAC length in bytes, matching each digest size: 20 for SHA-1, 32 for SHA-256 and
    /// 64 for SHA-512.
    /// </summary>
    public static int GetHashSize(HmacAlgorithm hmac)
    {
        switch (hmac)
        {
            case HmacAlgorithm.hmac_sha1:
                return 20;
            case HmacAlgorithm.hmac_sha256:
                return 32;
            case HmacAlgorithm.hmac_sha512:
                return 64;
            default:
                throw new CipherNotSupportedException("unknown hmac algorithm" + hmac);
        }
    }
}
