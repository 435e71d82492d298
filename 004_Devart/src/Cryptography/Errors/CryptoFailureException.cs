/*
 * Exception carrying only a message, for cryptographic failures.
 */
using System;

namespace Cryptography.Errors
{
    internal class CryptoFailureException : Exception
    {
        public CryptoFailureException(string message) : base(message)
        {
        }
    }
}
