using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Devart.Shell
{
  public enum ErrorReportInfoType
  {
  }

  /// <summary>
  /// A part's say in how an exception is reported.
  /// </summary>
  public interface IErrorHandler
  {
    void AddErrorReportText(ErrorReportInfoType infoType, StringBuilder text, object sender, Exception exception, IProductInfo product, int depth);
    string GetCustomMessage(Exception exception);
    bool IsFatalException(object sender, Exception exception);
    bool IsMessageException(object sender, Exception exception);
    bool ShouldShowMessageException(object sender, Exception exception);
    bool ShouldSuppressException(object sender, Exception exception);
    bool ShouldTrackMessages(Control control);
    IProductInfo GetProductInfo(object sender, Exception exception);
  }

  public interface IErrorReportService
  {
    void AddErrorHandler(IErrorHandler handler);
  }

  /// <summary>
  /// Keeps the registered error handlers; an exception any of them suppresses is not reported.
  /// </summary>
  public class ErrorReportService : IErrorReportService
  {
    private readonly List<IErrorHandler> handlers = new List<IErrorHandler>();

    public void AddErrorHandler(IErrorHandler handler)
    {
      if (handler != null)
        handlers.Add(handler);
    }

    public bool ShouldSuppress(object sender, Exception exception)
    {
      foreach (IErrorHandler handler in handlers)
      {
        if (handler.ShouldSuppressException(sender, exception))
          return true;
      }
      return false;
    }
  }
}
