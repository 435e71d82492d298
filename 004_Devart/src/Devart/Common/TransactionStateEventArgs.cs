using System;

namespace Devart.Common
{
  /// <summary>
  /// A transaction step that is about to happen (TransactionStateChangingEventHandler).
  /// </summary>
  public class TransactionStateChangingEventArgs : EventArgs
  {
    public TransactionStateChangingEventArgs(TransactionAction action, string savepointName)
    {
      Action = action;
      SavepointName = savepointName;
    }

    public TransactionAction Action { get; private set; }
    public string SavepointName { get; private set; }
  }

  /// <summary>
  /// A transaction step that has happened (TransactionStateChangedEventHandler).
  /// </summary>
  public class TransactionStateChangedEventArgs : EventArgs
  {
    public TransactionStateChangedEventArgs(TransactionAction action, string savepointName)
    {
      Action = action;
      SavepointName = savepointName;
    }

    public TransactionAction Action { get; private set; }
    public string SavepointName { get; private set; }
  }
}
