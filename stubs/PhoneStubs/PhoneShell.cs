// Stand-in for the Windows Phone 7 SDK's Microsoft.Phone.Shell: the application service that carries
// the app's lifecycle. The phone raises the lifecycle events; here the phone's part (stubs/PhoneHost)
// or a test raises them through the Raise calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
  public enum IdleDetectionMode
  {
    Enabled,
    Disabled
  }

  public class LaunchingEventArgs : EventArgs { }
  public class ActivatedEventArgs : EventArgs { }
  public class DeactivatedEventArgs : EventArgs { }
  public class ClosingEventArgs : EventArgs { }

  public class PhoneApplicationService
  {
    public static PhoneApplicationService Current { get; private set; }

    public IDictionary<string, object> State { get; private set; }
    public IdleDetectionMode UserIdleDetectionMode { get; set; }

    public event EventHandler<LaunchingEventArgs> Launching;
    public event EventHandler<ActivatedEventArgs> Activated;
    public event EventHandler<DeactivatedEventArgs> Deactivated;
    public event EventHandler<ClosingEventArgs> Closing;

    public PhoneApplicationService()
    {
      State = new Dictionary<string, object>();
      Current = this;
    }

    public void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
    public void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
    public void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
    public void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
  }
}
