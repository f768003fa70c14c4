namespace LorbeRel.Teams.Domain.Settings.Protocol
{
    /// <summary>
    /// Auto is 0, the enum default.
    /// </summary>
    public enum VpnProtocolSetting
    {
        Auto,
        IkeV2,
        OpenVpnUdp, 
        OpenVpnTcp
    }
}
