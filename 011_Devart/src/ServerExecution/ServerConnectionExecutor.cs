/*
 * Builds a server executor by passing a connection support object, and optionally an error
 * handler, straight to the base constructor, with no other logic of its own.
 */
using System.Data.Common;
using Devart.DbForge;
using System.Runtime.CompilerServices;
using Devart.DbForge.Repository;
using Devart.DbForge.Repository.Describe;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;

namespace ServerExecution
{
	internal class ServerConnectionExecutor: ServerExecutor
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ServerConnectionExecutor(IDataConnectionSupport connectionSupport): base(connectionSupport) {}

		/// <summary>
		/// The base receives a fixed false as its third argument, so callers of this constructor
		/// cannot set that value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ServerConnectionExecutor(IDataConnectionSupport connectionSupport, IErrorHandler errorHandler): base(connectionSupport, errorHandler, false) {}
	}
}
