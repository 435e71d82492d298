using System;
using System.Drawing;

namespace Devart.Shell
{
  /// <summary>
  /// Describes the product the shell hosts (name, edition, version, icon and images).
  /// </summary>
  public interface IProductInfo
  {
    string GetString(ProductInfoString type);
    Version Version { get; }
    BuildType BuildType { get; }
    Icon Icon { get; }
    Image GetImage(ProductImage imageType);
  }

  public enum ProductInfoString
  {
    Product,
    Edition,
    EditionName,
    SiteCode,
    SKU,
    ShortName,
    ShortProductName,
    FullProductName,
    ProductName,
    ProductNameWithEdition,
    ProductCompanyName,
    CompanyName,
    SDCFileExtension
  }

  public enum BuildType
  {
    Release
  }

  public enum ProductImage
  {
  }
}
