// Stand-in for SimpleWifi 1.0.0 (namespaces SimpleWifi.Win32 and SimpleWifi.Win32.Interop), the
// wrapper of the Windows WLAN API that LorbeRel.Teams.Infrastructure's WiFiMonitoring reads the
// connected network from. Off Windows there is no WLAN API, so the client lists no wireless
// interface.
using SimpleWifi.Win32.Interop;

namespace SimpleWifi.Win32
{
    public class WlanClient
    {
        public WlanInterface[] Interfaces { get; } = new WlanInterface[0];
    }

    public class WlanInterface
    {
        internal WlanInterface(WlanInterfaceState interfaceState, WlanConnectionAttributes currentConnection)
        {
            InterfaceState = interfaceState;
            CurrentConnection = currentConnection;
        }

        public WlanInterfaceState InterfaceState { get; }

        public WlanConnectionAttributes CurrentConnection { get; }
    }
}

namespace SimpleWifi.Win32.Interop
{
    /// <summary>
    /// The state of a wireless interface; Connected has the WLAN API's value.
    /// </summary>
    public enum WlanInterfaceState
    {
        Connected = 1
    }

    public struct WlanConnectionAttributes
    {
        internal WlanConnectionAttributes(string profileName)
        {
            this.profileName = profileName;
        }

        /// <summary>
        /// Name of the profile the interface is connected with.
        /// </summary>
        public string profileName;
    }
}
