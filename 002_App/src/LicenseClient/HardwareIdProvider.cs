using App.Licensing;

namespace LicenseClient
{
    /// <summary>
    /// This machine's hardware id for the licence service: the machine key the licence check
    /// binds licences to (all six hardware groups).
    /// </summary>
    internal static class HardwareIdProvider
    {
        public static string GetServerHardwareId()
        {
            return EmbeddedLicenseProvider.BuildKeyFromCacheC(true, true, true, true, true, true, true);
        }
    }
}
