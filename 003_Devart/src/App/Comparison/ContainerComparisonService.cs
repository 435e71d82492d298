using System.Runtime.CompilerServices;
using Devart.DbForge.Compare;
using Devart.Shell;

namespace App.Comparison
{
    /// <summary>
    /// Adds no behaviour of its own; all comparison logic comes from ComparisonService.
    /// </summary>
    internal class ContainerComparisonService : ComparisonService
    {
        /// <summary>
        /// NoInlining keeps this constructor as a separate frame in call stacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ContainerComparisonService(IIocContainer container)
            : base(container)
        {
        }
    }
}
