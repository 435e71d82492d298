using System.IO;
using Devart.Shell;
using ErrorReporting;
using Expiry;
using LicenseClient;
using LicensingClient;
using Logging;

namespace Qk38pmUhHWHgIcw22s
{
  /// <summary>
  /// The licensing part's services at start: the product activation service, the trial expiry
  /// notice, the error reporter's handler and, in console mode, the trace log in the user's
  /// product data folder.
  /// </summary>
  [IocRegistration]
  internal class LicensingRegistration : IIocModuleRegistration
  {
    public void Register(IIocContainerBuilder builder)
    {
      builder.RegisterSingletone<ProductActivator, ILicenseService>();
      builder.RegisterSingletone<TrialExpiryNotifier, t1QMol2PB399AhOkPP.IExpiryNotifier>();
      IProductInfo product = ServiceManager.GetService<IProductInfo>();
      ErrorReporter.Instance().Register(product);
      if (ServiceManager.ConsoleMode)
      {
        string directory = LicenseFileLocator.ProductDataUserPath(product);
        Directory.CreateDirectory(directory);
        TraceLog.Initialize(directory, product.GetString(ProductInfoString.ShortName));
      }
    }
  }
}
