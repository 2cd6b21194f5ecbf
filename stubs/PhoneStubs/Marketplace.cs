// Stand-in for the Windows Phone 7 SDK's Microsoft.Phone.Marketplace: the store's licence. There is no
// store here, so the app is unpaid (a trial); only a test's own call may say otherwise.
namespace Microsoft.Phone.Marketplace
{
  public sealed class LicenseInformation
  {
    internal static bool PaidForTests { get; set; }

    public bool IsTrial()
    {
      return !PaidForTests;
    }
  }
}
