using System.Collections;
using System.Text;

namespace Devart.DbForge.Utils
{
    public static class ToStringConverter
    {
        /// <summary>
        /// Writes the bits as '0'/'1' characters, first bit first (the text form of a bit string).
        /// </summary>
        public static string ConvertBitArrayToString(BitArray bits)
        {
            StringBuilder result = new StringBuilder(bits.Length);
            for (int i = 0; i < bits.Length; i++)
                result.Append(bits[i] ? '1' : '0');
            return result.ToString();
        }
    }
}
