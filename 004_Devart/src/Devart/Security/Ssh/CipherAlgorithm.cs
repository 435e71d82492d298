/*
 * Enumerates cipher choices, each with an explicit, non-contiguous integer value.
 */
namespace Devart.Security.Ssh
{
	internal enum CipherAlgorithm
	{
		TripleDES = 3,
		Blowfish = 6,
		AES128 = 10,
		AES128Ctr = 11,
		AES192 = 12,
		AES192Ctr = 13,
		AES256 = 14,
		AES256Ctr = 15,
	};
}
