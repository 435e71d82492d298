using System;

namespace Devart.Shell
{
  /// <summary>
  /// What the shell is started with: the product it hosts.
  /// </summary>
  public class ShellInitParameters
  {
    public ShellInitParameters(IProductInfo productInfo)
    {
      if (productInfo == null)
        throw new ArgumentNullException("productInfo");
      ProductInfo = productInfo;
    }

    public IProductInfo ProductInfo { get; private set; }
  }
}
