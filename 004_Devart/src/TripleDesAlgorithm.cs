/*
 * Abstract SymmetricAlgorithm whose static Create hides the inherited one and always returns a new
 * TripleDesCipher.
 */
using System.Security.Cryptography;

internal abstract class TripleDesAlgorithm : SymmetricAlgorithm
{
	public static new TripleDesAlgorithm Create()
	{
		return new TripleDesCipher();
	}

	protected TripleDesAlgorithm()
	{
	}
}
