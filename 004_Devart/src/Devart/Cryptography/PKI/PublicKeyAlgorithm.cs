/*
 * Names three public key algorithm kinds, visible only inside this assembly.
 */
namespace Devart.Cryptography.PKI
{
    internal enum PublicKeyAlgorithm
    {
        DSA,
        RSA,
        ED25519
    }
}
