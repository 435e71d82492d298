/*
 * Thrown after a describe run with the database error messages it collected.
 */
using System;

namespace Devart.DbForge.DbObjectModels.Describe
{
    public class DbReaderException : Exception
    {
        public DbReaderException(string text, Exception innerException)
            : base(text, innerException)
        {
        }
    }
}
