// Stand-in for the Windows Phone 7 SDK's Microsoft.Phone.Info and Microsoft.Phone.Net.NetworkInformation:
// the device's properties and network type, answered from this machine. The anonymous user id needs the
// phone's sign-in, which is not here, so it is never found.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SystemInterface = System.Net.NetworkInformation.NetworkInterface;
using SystemInterfaceType = System.Net.NetworkInformation.NetworkInterfaceType;

namespace Microsoft.Phone.Info
{
  public static class DeviceExtendedProperties
  {
    public static bool TryGetValue(string propertyName, out object propertyValue)
    {
      switch (propertyName)
      {
        case "DeviceManufacturer":
          var vendor = "/sys/class/dmi/id/sys_vendor";
          propertyValue = File.Exists(vendor) ? File.ReadAllText(vendor).Trim() : RuntimeInformation.OSDescription;
          return true;
        case "DeviceName": propertyValue = Environment.MachineName; return true;
        case "DeviceFirmwareVersion": propertyValue = RuntimeInformation.OSDescription; return true;
        case "DeviceHardwareVersion": propertyValue = RuntimeInformation.OSArchitecture.ToString(); return true;
        case "DeviceTotalMemory": propertyValue = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes; return true;
        case "ApplicationCurrentMemoryUsage": propertyValue = Process.GetCurrentProcess().WorkingSet64; return true;
        case "ApplicationPeakMemoryUsage": propertyValue = Process.GetCurrentProcess().PeakWorkingSet64; return true;
      }
      // Every name not listed gives false here, including DeviceUniqueId, which the phone answers
      // with a byte array.
      propertyValue = null;
      return false;
    }
  }

  public static class UserExtendedProperties
  {
    public static bool TryGetValue(string propertyName, out object propertyValue)
    {
      propertyValue = null;
      return false;
    }
  }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
  public enum NetworkInterfaceType
  {
    None,
    Unknown,
    Ethernet,
    Wireless80211,
    MobileBroadbandGsm,
    MobileBroadbandCdma
  }

  public static class NetworkInterface
  {
    /// <summary>
    /// The type of the first interface of this machine that is up, loopback aside.
    /// </summary>
    public static NetworkInterfaceType NetworkInterfaceType
    {
      get
      {
        var up = SystemInterface.GetAllNetworkInterfaces().FirstOrDefault(i =>
          i.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
          i.NetworkInterfaceType != SystemInterfaceType.Loopback);
        if (up == null) return NetworkInterfaceType.None;
        switch (up.NetworkInterfaceType)
        {
          case SystemInterfaceType.Ethernet: return NetworkInterfaceType.Ethernet;
          case SystemInterfaceType.Wireless80211: return NetworkInterfaceType.Wireless80211;
          case SystemInterfaceType.Wwanpp: return NetworkInterfaceType.MobileBroadbandGsm;
          case SystemInterfaceType.Wwanpp2: return NetworkInterfaceType.MobileBroadbandCdma;
          default: return NetworkInterfaceType.Unknown;
        }
      }
    }
  }
}
