using System.Web;

namespace App.Licensing
{
  /// <summary>
  /// The host side of the licence runtime: the licence state the watchers report to, and the
  /// change notice the provider refreshes its stored state on.
  /// </summary>
  internal static class LicenseHost
  {
    internal static class SystemEvents
    {
      internal delegate void SystemEventHandler();

      internal static event SystemEventHandler SystemChanged;

      private static readonly LicenseState state = new LicenseState();

      internal static LicenseState xd185R0Yy7()
      {
        return state;
      }

      /// <summary>
      /// A licence check failed: the state is marked invalid and the change is announced.
      /// </summary>
      internal static void NotifyLicenseFailure()
      {
        state.u188Lcgc7g = LicenseActionCodes.LicenseAction.Invalid;
        mh68VnEjZo();
      }

      internal static void RmK8h6d8lY()
      {
        NotifyLicenseFailure();
      }

      /// <summary>
      /// Announces a change of the licence state.
      /// </summary>
      internal static void mh68VnEjZo()
      {
        SystemEventHandler handler = SystemChanged;
        if (handler != null)
          handler();
      }

      /// <summary>
      /// Records the session whose licence server fell silent.
      /// </summary>
      internal static void dKx8Fl24sy(string sessionToken)
      {
        state.LostSession = sessionToken;
      }
    }

    /// <summary>
    /// The current licence state: the action decided for it and, with deferred set, only
    /// recorded; the count of days used.
    /// </summary>
    internal class LicenseState
    {
      internal bool Rlj8r3XEPB;
      internal string LostSession;
      internal int DaysUsed;
      private LicenseActionCodes.LicenseAction pending;

      internal LicenseActionCodes.LicenseAction u188Lcgc7g { get; set; }

      /// <summary>
      /// Inside a web request the program runs as an assembly loaded by a host; else from disk.
      /// </summary>
      internal DeploymentContext.DeploymentKind FAitDiJtR6()
      {
        return HttpContext.Current != null ? DeploymentContext.DeploymentKind.ExternalAssembly : DeploymentContext.DeploymentKind.HDD;
      }

      internal void Rk7tdCtO2b(LicenseActionCodes.LicenseAction action)
      {
        pending = action;
      }

      internal LicenseActionCodes.LicenseAction w5Zt3rxH2U()
      {
        return pending;
      }

      internal void hZktLZbCAK(LicenseActionCodes.LicenseAction action)
      {
        u188Lcgc7g = action;
      }

      internal void HVhtchgiEq(LicenseActionCodes.LicenseAction action)
      {
        u188Lcgc7g = action;
      }

      internal void mFGtG8qjjl(int days)
      {
        DaysUsed = days;
      }
    }
  }
}
