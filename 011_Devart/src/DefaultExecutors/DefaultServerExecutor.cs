/*
 * Gives the IoC container a concrete ServerExecutor to build. It forwards a connection and, in the
 * second overload, an error handler plus a fixed false to the base.
 */
using Devart.DbForge;
using Devart.Shell;
using Devart.DbForge.Repository;
using Devart.DbForge.Repository.Describe;

namespace DefaultExecutors
{
  internal class DefaultServerExecutor : Devart.DbForge.Repository.Describe.ServerExecutor
  {
    public DefaultServerExecutor(IDataConnectionSupport connection)
      : base(connection)
    {
    }

    public DefaultServerExecutor(IDataConnectionSupport connection, IErrorHandler errorHandler)
      : base(connection, errorHandler, false)
    {
    }
  }
}
