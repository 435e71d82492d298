/*
 * Abstract base for private keys, giving access to the public key and the algorithm.
 */
using Devart.Cryptography.PKI;

internal abstract class PrivateKeyBase
{
	public abstract PublicKeyBase PublicKey();

	public abstract PublicKeyAlgorithm Algorithm();

	protected PrivateKeyBase()
	{
	}
}
