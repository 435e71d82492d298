/*
 * Subclasses ComparisonService without adding behavior; it only sets a fixed Guid and passes the
 * IIocContainer to the base constructor.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Devart.DbForge.Compare;
using Devart.Shell;

namespace App.Comparison
{
    /// <summary>
    /// A fixed Guid gives this class the same identity in every build.
    /// </summary>
    [Guid("5B0E7C41-8C1D-4E54-9E0B-2F6A3C7D9A10")]
    internal class PgSqlComparisonService : ComparisonService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PgSqlComparisonService(IIocContainer container)
            : base(container)
        {
        }
    }
}
