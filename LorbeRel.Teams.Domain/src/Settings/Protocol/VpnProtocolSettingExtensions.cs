/*
 * Maps the protocol setting to the VPN technology used for server matching, and to the label sent
 * with analytics.
 */
using System;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Settings.Protocol
{
    public static class VpnProtocolSettingExtensions
    {
        public static VpnTechnology ToVpnTechnology(this VpnProtocolSetting s)
        {
            switch (s)
            {
                case VpnProtocolSetting.IkeV2:
                    return VpnTechnology.IkeV2;
                case VpnProtocolSetting.OpenVpnUdp:
                    return VpnTechnology.OpenUdp;
                case VpnProtocolSetting.OpenVpnTcp:
                    return VpnTechnology.OpenTcp;
                // Automatic and any unlisted value have no single technology and throw, so callers
                // must handle Automatic before calling.
                default:
                    throw new ArgumentOutOfRangeException(nameof(s), s, "Cannot map this VpnProtocolSetting to VpnTechnology");
            }
        }

        public static string ToAnalyticsString(this VpnProtocolSetting s)
        {
            switch (s)
            {
                case VpnProtocolSetting.Automatic:
                    return "Automatic";
                case VpnProtocolSetting.IkeV2:
                    return "IKEv2";
                case VpnProtocolSetting.OpenVpnUdp:
                    return "OpenVPN UDP";
                case VpnProtocolSetting.OpenVpnTcp:
                    return "OpenVPN TCP";
                default:
                    // Unlisted values fall back to the enum's own name, or to its number if it has
                    // no name.
                    return s.ToString();
            }
        }
    }
}
