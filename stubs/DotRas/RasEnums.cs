// Stand-in for the DotRas.for.Win7 1.3.0 enums (Windows RAS constants), only the members that
// DalnoTro.IkeV2NetworkSdk uses or that this stand-in's dialer reports.
namespace DotRas
{
    public enum RasPhoneBookType
    {
        User,
        AllUsers,
        Custom
    }

    public enum RasDeviceType
    {
        Vpn
    }

    public enum RasEntryType
    {
        Vpn = 2
    }

    public enum RasVpnStrategy
    {
        IkeV2Only = 7
    }

    public enum RasFramingProtocol
    {
        Ppp = 1
    }

    public enum RasEncryptionType
    {
        RequireMax = 3
    }

    public enum RasConnectionState
    {
        OpenPort = 0,
        ConnectDevice = 2,
        Authenticate = 5,
        Authenticated = 14,
        Connected = 0x2000,
        Disconnected = 0x2001
    }
}
