namespace LorbeRel.Teams.Domain.Settings.Protocol
{
    /// <summary>
    /// Automatic is 0, the enum default.
    /// </summary>
    public enum VpnProtocolSetting
    {
        Automatic,
        IkeV2,
        OpenVpnUdp, 
        OpenVpnTcp
    }
}
