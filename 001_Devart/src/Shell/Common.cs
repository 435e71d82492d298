using System;

namespace Devart.Shell
{
  /// <summary>
  /// An exception whose message is meant for the user as it is.
  /// </summary>
  [Serializable]
  public class MessageException : Exception
  {
    public MessageException(string message)
      : base(message)
    {
    }
  }

  public static class Guard
  {
    public static void ArgumentNotNull<T>(T argument, string name)
    {
      if (argument == null)
        throw new ArgumentNullException(name);
    }
  }

  /// <summary>
  /// A long operation that can be asked to stop.
  /// </summary>
  public interface IAsyncOperation
  {
    bool CancelRequested { get; }
  }

  /// <summary>
  /// Named properties read and written by name.
  /// </summary>
  public interface IPropertyProvider
  {
    bool IsPropertySupported(string propertyName);
    object GetProperty(string propertyName);
    object GetProperty(string propertyName, params object[] args);
    void SetProperty(string propertyName, object value);
  }

  /// <summary>
  /// Common words of the user interface.
  /// </summary>
  public static class GlossaryRes
  {
    public static string Keys { get { return "Keys"; } }
    public static string Databases { get { return "Databases"; } }
    public static string Output { get { return "Output"; } }
    public static string Options { get { return "Options"; } }
    public static string AbortButton { get { return "&Abort"; } }
    public static string CancelButton { get { return "Cancel"; } }
    public static string YesButton { get { return "&Yes"; } }
    public static string YesToAllButton { get { return "Yes to &All"; } }
    public static string NoButton { get { return "&No"; } }
  }
}

namespace Devart.Shell.Common
{
  /// <summary>
  /// Receives the progress of a long operation.
  /// </summary>
  public interface IProgress
  {
  }
}
