/*
 * Thin subclass of the describe-layer ServerExecutor over a data connection provider that adds no
 * behavior of its own; the second constructor also passes an error handler and a fixed false flag
 * to the base.
 */
using System.Runtime.CompilerServices;
using Devart.DbForge;
using Devart.DbForge.Repository;
using Devart.DbForge.Repository.Describe;

namespace ServerExecution
{
	internal class DataConnectionExecutor : Devart.DbForge.Repository.Describe.ServerExecutor
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DataConnectionExecutor(IDataConnectionSupport prov_) : base(prov_)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DataConnectionExecutor(IDataConnectionSupport prov_, IErrorHandler errHandler_) : base(prov_, errHandler_, false)
		{
		}
	}
}
