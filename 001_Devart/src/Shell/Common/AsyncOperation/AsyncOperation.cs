using System;
using System.Threading;

namespace Devart.Shell.Common.AsyncOperation
{
  /// <summary>
  /// An operation run on the calling thread (wait) or on a background thread, which can be asked
  /// to stop; subclasses do the work in Execute and poll CancelRequested.
  /// </summary>
  public abstract class AsyncOperation : IAsyncOperation
  {
    private volatile bool cancelRequested;
    private volatile bool isDone = true;

    public bool CancelRequested
    {
      get { return cancelRequested; }
    }

    public bool IsDone
    {
      get { return isDone; }
    }

    public void Start(bool wait)
    {
      if (!isDone)
        throw new InvalidOperationException("The operation is already running.");
      isDone = false;
      cancelRequested = false;
      if (wait)
        Run();
      else
        new Thread(Run) { IsBackground = true }.Start();
    }

    public virtual void Cancel()
    {
      cancelRequested = true;
    }

    private void Run()
    {
      try
      {
        Execute();
      }
      finally
      {
        isDone = true;
      }
    }

    protected abstract void Execute();
  }
}
