/*
 * Raised when a describe finds its connection closed; Load swallows it.
 */
using System;

namespace Devart.DbForge.DbObjectModels.Describe
{
    internal class ShellConnectionClosingException : Exception
    {
        public ShellConnectionClosingException()
        {
        }
    }
}
