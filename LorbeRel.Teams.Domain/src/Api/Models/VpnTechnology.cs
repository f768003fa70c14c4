namespace LorbeRel.Teams.Domain.Api.Models
{
    /// <summary>
    /// Protocol values from the API; the numbers do not match VpnProtocolSetting.
    /// </summary>
    public enum VpnTechnology
    {
        /// <summary>
        /// Default no-value
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// IKEv2/IPSec
        /// </summary>
        IkeV2 = 0,

        /// <summary>
        /// OpenVPN TCP
        /// </summary>
        OpenTcp = 1,

        /// <summary>
        /// OpenVPN UDP
        /// </summary>
        OpenUdp = 2
    }
}
