using System.ComponentModel;

namespace IbtUheLOOW1Lh97uoPf
{
  /// <summary>
  /// The licence state the trial notice reads: txnZzgEfS8 is true while the program is licensed
  /// (its licence check grants a licence), IBar78bA3b while it is not.
  /// </summary>
  internal static class BxM50SLQS5KbaF8v9WH
  {
    internal static bool txnZzgEfS8()
    {
      return LicenseManager.IsValid(typeof(Qk38pmUhHWHgIcw22s.Program));
    }

    internal static bool IBar78bA3b()
    {
      return !txnZzgEfS8();
    }
  }
}

namespace t1QMol2PB399AhOkPP
{
  /// <summary>
  /// Tells the user that the trial is over and ends the program.
  /// </summary>
  internal interface IExpiryNotifier
  {
    void ShowExpiredMessage();
    void Reset();
    void Terminate(bool force);
    bool CanExit();
  }
}
