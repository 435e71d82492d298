using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Threading;
using App.Licensing;
using Devart.LicensingService;
using LicenseClient;
using LicensingClient;
using Microsoft.Win32;
using Qk38pmUhHWHgIcw22s;
using Stubs;
using Xunit;

namespace Tests
{
  public class LicensingTests
  {
    // The start's licence check: nothing on this machine grants a licence, so Validate refuses.
    [Fact]
    public void ValidateRefusesOnThisMachine()
    {
      var e = Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(Program)));
      Assert.Contains("could not be granted", e.Message);
    }

    // The trial notice on an unlicensed machine does not let the program go on: it cancels the start.
    [Fact]
    public void TrialNoticeEndsTheUnlicensedStart()
    {
      Assert.Throws<OperationCanceledException>(() => new Expiry.TrialExpiryNotifier().Terminate(false));
    }

    // A licence put into the store without the signature of the key table is refused as such.
    [Fact]
    public void UnsignedStoredLicenceIsRefused()
    {
      Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(Program)));
      string store = LicenseFieldNames.LicenseFieldKey01 + EmbeddedLicenseProvider.lastLicenseKey + Support.CryptoProvider.GetString(290);
      var forged = new LicenseData { LicenseBlob = BitConverter.GetBytes(4).Concat(new byte[8]).ToArray() };
      try
      {
        EmbeddedLicenseProvider.PersistLicense(ref forged, typeof(Program), false, null);
        var e = Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(Program)));
        Assert.Contains("not validly signed", e.Message);
      }
      finally
      {
        Registry.CurrentUser.DeleteSubKeyTree(store, false);
      }
    }

    // Activation reaches the licence server the setting names (the refusing stand-in) and the
    // refusal comes back as a failed activation with its message.
    [Fact]
    public void ActivationIsRefusedByTheServer()
    {
      using (var server = new RefusingLicenseServer(ConfigurationManager.AppSettings[LicenseRequestContext.HostSetting]))
      {
        ActivationResult result = new ProductActivator().Activate(new LicenseRequestContext(), new ProductInfoProvider(), "KEY-1", CancellationToken.None, false);
        Assert.False(result.Success);
        Assert.Equal("Serial number is invalid. Please check the serial number.", result.ErrorMessage);
        Assert.Contains(server.Actions, a => a.EndsWith("/GetProductLicenseByRequest"));
      }
    }

    // The status check on error (here a refusal) does not answer Valid.
    [Fact]
    public void StatusCheckOnErrorIsNotValid()
    {
      using (var server = new RefusingLicenseServer(ConfigurationManager.AppSettings[LicenseRequestContext.HostSetting]))
      {
        LisenseStatus status = new ProductActivator().CheckStatus(new LicenseRequestContext(), new ProductInfoProvider(), "KEY-1", HardwareIdProvider.GetServerHardwareId());
        Assert.NotEqual(LisenseStatus.Valid, status);
        Assert.Contains(server.Actions, a => a.EndsWith("/GetProductLicenseStatus"));
      }
    }

    // Deactivation is sent as a deactivation and its refusal is reported as a failure.
    [Fact]
    public void DeactivationIsRefusedByTheServer()
    {
      using (var server = new RefusingLicenseServer(ConfigurationManager.AppSettings[LicenseRequestContext.HostSetting]))
      {
        ActivationResult result = new ProductActivator().DeactivateOnline(new LicenseRequestContext(), new ProductInfoProvider(), "KEY-1", "hw", CancellationToken.None);
        Assert.False(result.Success);
        Assert.Equal(new[] { "http://tempuri.org/DevartLicensing/DeactivateProductLicense" }, server.Actions);
      }
    }
  }
}
