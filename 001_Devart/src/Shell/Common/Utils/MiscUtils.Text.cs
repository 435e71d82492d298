using System.IO;
using System.Text;

namespace Devart.Shell.Common.Utils
{
    public static partial class MiscUtils
    {
        /// <summary>
        /// Writes text for a quoted SQL string literal: quotes are doubled, and backslashes and control
        /// characters are written as backslash escapes (the literal carries an E prefix where escapes apply).
        /// </summary>
        public static void EscapeString(string text, TextWriter writer)
        {
            foreach (char ch in text)
            {
                switch (ch)
                {
                    case '\'': writer.Write("''"); break;
                    case '\\': writer.Write(@"\\"); break;
                    case '\r': writer.Write(@"\r"); break;
                    case '\n': writer.Write(@"\n"); break;
                    case '\t': writer.Write(@"\t"); break;
                    case '\b': writer.Write(@"\b"); break;
                    case '\f': writer.Write(@"\f"); break;
                    default: writer.Write(ch); break;
                }
            }
        }

        /// <summary>
        /// Hexadecimal digits of the bytes, lower case unless upperCase is set.
        /// </summary>
        public static string ToHex(byte[] bytes, bool upperCase)
        {
            string format = upperCase ? "X2" : "x2";
            StringBuilder result = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                result.Append(b.ToString(format));
            return result.ToString();
        }
    }
}
