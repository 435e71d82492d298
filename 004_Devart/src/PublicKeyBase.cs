/*
 * Abstract base for public keys: each writes itself to an IKeyWriter and reports its algorithm.
 */
using Devart.Cryptography.PKI;

internal abstract class PublicKeyBase
{
	public abstract void WriteTo(IKeyWriter writer);

	public abstract PublicKeyAlgorithm Algorithm();

	protected PublicKeyBase()
	{
	}
}
