/// <summary>
/// Decrypting ICryptoTransform: it checks the arguments, runs the cipher's DecryptCbc over the
/// whole block-aligned input and returns inputCount as the number of bytes written.
/// </summary>
internal sealed class CbcDecryptor : CipherTransformBase
{
	public CbcDecryptor(TripleDesCipher cipher) : base(cipher)
	{
	}

	public override int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		this.ValidateArguments(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		this.cipher.DecryptCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		return inputCount;
	}
}
