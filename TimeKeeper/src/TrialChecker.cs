/*
 * Caches the store's trial-license status; IsTrial reads false until Check has run once.
 */
using Microsoft.Phone.Marketplace;

namespace TimeKeeper
{
  public static class TrialChecker
  {
    #region Property

    public static bool IsTrial { get; private set; }

    #endregion

    #region Method

    public static void Check()
    {
      IsTrial = new LicenseInformation().IsTrial();
    }

    #endregion
  }
}
