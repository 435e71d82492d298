using System;
using System.IO;
using Devart.Shell;

namespace LicenseClient
{
    /// <summary>
    /// Where a licence downloaded from the licence service is kept: one file per product and
    /// hardware id in the user's product data folder.
    /// </summary>
    internal static class LicenseFileLocator
    {
        public static string ServerFileName(IProductInfo productInfo, string hardwareId)
        {
            return productInfo.GetString(ProductInfoString.Product) + "_" + hardwareId + ".lic";
        }

        public static string ProductDataUserPath(IProductInfo productInfo)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productInfo.GetString(ProductInfoString.Product));
        }
    }
}
