/*
 * Keeps the screen from locking while the user is idle. Enable saves the current idle-detection
 * mode and disables it, and Disable restores the saved mode. Any failure in either is silently
 * swallowed.
 */
using Microsoft.Phone.Shell;

namespace TimeKeeper
{
  public static class ScreenLockPreventer
  {
    #region Property

    private static IdleDetectionMode Original { get; set; }

    #endregion

    #region Method

    public static void Enable()
    {
      try
      {
        Original = PhoneApplicationService.Current.UserIdleDetectionMode;
        PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
      }
      catch { }
    }

    public static void Disable()
    {
      try { PhoneApplicationService.Current.UserIdleDetectionMode = Original; }
      catch { }
    }

    #endregion
  }
}
