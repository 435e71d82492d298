using System;

namespace Devart.Common
{
  /// <summary>
  /// Where a transport reports its failures. The empty sink rethrows errors and drops warnings.
  /// </summary>
  internal class ErrorSink
  {
    public static readonly ErrorSink Empty = new ErrorSink();

    public virtual void AppendException(Exception e)
    {
      System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
    }

    public virtual void AppendReadException(Exception e)
    {
      System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
    }

    public virtual void AppendWriteException(Exception e)
    {
      System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
    }

    public virtual void AppendWarning(Exception e)
    {
    }
  }
}
