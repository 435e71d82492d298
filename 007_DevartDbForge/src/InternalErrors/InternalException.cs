/*
 * Defines a parameterless exception type visible only inside its own assembly.
 */
using System;
using System.Runtime.CompilerServices;

namespace InternalErrors
{
    // === Internal exception type ===
    internal class InternalException : Exception
    {
        /// <summary>
        /// The JIT never inlines this constructor into its callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InternalException() { }
    }
}
