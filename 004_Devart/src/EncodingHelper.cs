/*
 * Wraps Encoding.Default and Encoding.GetEncoding(codePage) as two static pass-through helpers.
 */
using System.Text;
internal static class EncodingHelper
{
	public static Encoding DefaultEncoding()
	{
		return Encoding.Default;
	}

	public static Encoding GetEncoding(int codePage)
	{
		return Encoding.GetEncoding(codePage);
	}
}
