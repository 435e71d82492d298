/// <summary>
/// Encrypting ICryptoTransform: it checks the arguments, passes the block-aligned input to the
/// cipher's EncryptCbc and returns inputCount as the number of bytes written.
/// </summary>
internal sealed class CbcEncryptor : CipherTransformBase
{
	public CbcEncryptor(TripleDesCipher cipher) : base(cipher)
	{
	}

	public override int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		this.ValidateArguments(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		this.cipher.EncryptCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		return inputCount;
	}
}
