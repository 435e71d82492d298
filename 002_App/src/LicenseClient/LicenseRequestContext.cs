using System.Configuration;

namespace LicenseClient
{
    /// <summary>
    /// Where and how a licence request is sent: the licence service address (the program's
    /// setting LicensingServiceUrl unless given), whether the MAC address is the hardware id, and
    /// the machine card file that lists products to activate together.
    /// </summary>
    internal class LicenseRequestContext
    {
        public const string HostSetting = "LicensingServiceUrl";

        private readonly string host;
        private readonly bool useMacAsHardwareId;
        private readonly string cardFileName;

        public LicenseRequestContext()
            : this(ConfigurationManager.AppSettings[HostSetting], false, null)
        {
        }

        public LicenseRequestContext(string host, bool useMacAsHardwareId, string cardFileName)
        {
            this.host = host;
            this.useMacAsHardwareId = useMacAsHardwareId;
            this.cardFileName = cardFileName;
        }

        public string GetSelectedHost()
        {
            return host;
        }

        public bool UseMacAsHardwareId()
        {
            return useMacAsHardwareId;
        }

        public string GetCardFileName()
        {
            return cardFileName;
        }
    }
}
