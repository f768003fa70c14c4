/*
 * Reports a protocol choice under the VPN Protocol category. The label is built once in the
 * constructor from the chosen VpnProtocolSetting, and the Action is always SelectProtocol.
 */
using System;
using LorbeRel.Teams.Domain.Settings.Protocol;

namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class SelectProtocol : AnalyticEventBase
    {
        public SelectProtocol(VpnProtocolSetting selectedProtocol)
        {
            // Each of the four defined members maps to fixed display text, so OpenVpnUdp gives
            // "Selected OpenVPN UDP" rather than the enum name.
            switch (selectedProtocol)
            {
                case VpnProtocolSetting.Automatic:
                    Label = $"Selected Automatic";
                    return;
                case VpnProtocolSetting.IkeV2:
                    Label = $"Selected IKEv2";
                    return;
                case VpnProtocolSetting.OpenVpnUdp:
                    Label = $"Selected OpenVPN UDP";
                    return;
                case VpnProtocolSetting.OpenVpnTcp:
                    Label = $"Selected OpenVPN TCP";
                    return;
                // Any other value falls back to the enum's ToString. An undefined cast such as
                // (VpnProtocolSetting)7 gives "Selected 7".
                default:
                    Label = $"Selected {selectedProtocol}";
                    return;
            }
        }

        public override string Category => Analytics.Category.VPNProtocol;
        public override string Action => AppAction.SelectProtocol;
        public override string Label { get; }
    }
}
