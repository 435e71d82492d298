using System;
using System.Drawing;
using System.Resources;
using Devart.Shell;
using Imaging;

namespace Qk38pmUhHWHgIcw22s
{
  /// <summary>
  /// The program's product description for the shell and the licence service: names, edition,
  /// version, icon and images (from the program's resources, when they are there).
  /// </summary>
  internal class ProductInfoProvider : IProductInfo
  {
    private const string ProductName = "PostgreSQL Data Compare";
    private const string Edition = "Standard";

    public Version Version
    {
      get { return typeof(ProductInfoProvider).Assembly.GetName().Version; }
    }

    public BuildType BuildType
    {
      get { return BuildType.Release; }
    }

    public Icon Icon
    {
      get
      {
        try
        {
          return global::Resource.Icon;
        }
        catch (MissingManifestResourceException)
        {
          return null;
        }
      }
    }

    public string GetString(ProductInfoString type)
    {
      switch (type)
      {
        case ProductInfoString.Product:
          return "DataCompare";
        case ProductInfoString.Edition:
        case ProductInfoString.EditionName:
          return Edition;
        case ProductInfoString.ShortName:
          return "dc";
        case ProductInfoString.ShortProductName:
          return "Data Compare";
        case ProductInfoString.FullProductName:
        case ProductInfoString.ProductName:
          return ProductName;
        case ProductInfoString.ProductNameWithEdition:
          return ProductName + " " + Edition;
        case ProductInfoString.SDCFileExtension:
          return ".dcomp";
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// The about picture: the about bitmap with the product logo drawn on it.
    /// </summary>
    public Image GetImage(ProductImage imageType)
    {
      try
      {
        return ImageHelper.ComposeAboutImage(global::Resource.About, global::Resource.Logo);
      }
      catch (MissingManifestResourceException)
      {
        return null;
      }
    }
  }
}
