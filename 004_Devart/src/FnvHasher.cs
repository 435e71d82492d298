using System;

/// <summary>
/// Tool for generation 32-bit hash code
/// </summary>
internal sealed class FnvHasher
{
    /// <summary>
    /// Calculates 32-bit hash code
    /// </summary>
    /// <param name="s">Some string</param>
    /// <returns>32-bit hash code</returns>
    internal static uint Fnv32(string s)
    {
        const UInt32 FNV_BASE = 2166136261;
        const UInt32 FNV_PRIME = 16777619;

        // Null hashes to 0 and empty gives the FNV offset basis. This is FNV-1a over UTF-16 chars;
        // in an unchecked context the multiply wraps modulo 2^32.
        UInt32 hashCode = 0;

        if (s != null)
        {
            hashCode = FNV_BASE;

            for (int i = 0; i < s.Length; i++)
                hashCode = (UInt32)((s[i] ^ hashCode) * FNV_PRIME);
        }

        return hashCode;
    }
}
