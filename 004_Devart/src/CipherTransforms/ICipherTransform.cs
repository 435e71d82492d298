/*
 * Contract for a byte-array transform that is initialized, then applied, and reports a size.
 */
namespace CipherTransforms
{
	internal interface ICipherTransform
	{
		void Initialize();

		byte[] Transform(byte[] data);

		int Size
		{
			get;
		}
	}
}
