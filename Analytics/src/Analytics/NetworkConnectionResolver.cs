/*
 * Classifies the phone's current network link as a ConnectionState. Known interface types map
 * directly; any other type falls through to a general availability check.
 */
namespace Analytics
{
    using Microsoft.Phone.Net.NetworkInformation;

    internal class NetworkConnectionResolver
    {
        public static ConnectionState GetConnectionType()
        {
            DebugLogger.Log(StringTable.ReadString(0x948));
            switch (NetworkInterface.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Wireless80211:
                    return ConnectionState.WiFi;

                // Both GSM and CDMA broadband count as Mobile.
                case NetworkInterfaceType.MobileBroadbandGsm:
                case NetworkInterfaceType.MobileBroadbandCdma:
                    return ConnectionState.Mobile;

                case NetworkInterfaceType.None:
                    return ConnectionState.NotConnected;

                case NetworkInterfaceType.Unknown:
                    return ConnectionState.Unknown;
            }
            // For unlisted interface types, any available network is reported only as Connected,
            // without a link type.
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                return ConnectionState.Connected;
            }
            return ConnectionState.NotConnected;
        }
    }
}
