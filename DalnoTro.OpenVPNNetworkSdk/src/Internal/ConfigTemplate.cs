/*
 * Builds the text of an OpenVPN client configuration from a fixed template and one block of lines
 * generated per connection. The template holds the options that never change and an embedded CA
 * certificate. CreateConfigContent fills the template's two placeholders: the protocol keyword
 * from Map, and lines for the remote endpoints, DNS servers, split-tunnel routes and DNS blocking,
 * each chosen from its arguments. NetMaskLengthToIp turns route prefix lengths into dotted masks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace DalnoTro.OpenVPNNetworkSdk.Internal
{
    public static class ConfigTemplate
    {
        /// <summary>
        /// Composite format string where {0} takes the protocol keyword and {1} the generated
        /// lines, so any literal brace added to this text must be doubled or string.Format throws.
        /// The pull-filter line drops server-pushed DNS options, so only DNS lines written into
        /// this config apply.
        /// </summary>
        private const string ConfigStringFormat = @"
client

dev tun
proto {0}
{1}
pull-filter ignore ""dhcp-option DNS""
remote-random
resolv-retry infinite
nobind
tun-mtu 1500
tun-mtu-extra 32
mssfix 1450
persist-key
persist-tun
ping 15
ping-restart 0
ping-timer-rem
reneg-sec 0
remote-cert-tls server
auth-user-pass
disable-dco

# Compress-lzo is not compactible with 2.3 clients so using deprecated comp-lzo
#no comp-lzo
verb 3
pull
fast-io
cipher AES-256-CBC
auth SHA512
<ca>

-----BEGIN CERTIFICATE-----
MIIFMDCCAxigAwIBAgIBATANBgkqhkiG9w0BAQ0FADA7MQswCQYDVQQGEwJWRzER
MA8GA1UEChMIQ3liZXJIb3AxGTAXBgNVBAMTEEN5YmVySG9wIFJvb3QgQ0EwHhcN
MTgwMTAxMDAwMDAwWhcNMjgwMTAxMDAwMDAwWjA7MQswCQYDVQQGEwJWRzERMA8G
A1UEChMIQ3liZXJIb3AxGTAXBgNVBAMTEEN5YmVySG9wIFJvb3QgQ0EwggIiMA0G
CSqGSIb3DQEBAQUAA4ICDwAwggIKAoICAQDnyzJH2GfoASW2oCRoz7MKUwVUYtMN
tRCv/vsyd0j+PKE7G2w0sqnBxyO19jXbI7MJGfYVEygxquKs9VopblbcTk//sV8k
oQ6Zd0vM5OhUE8R2mJQc1+xKMACmNeiKLDtfedWtETwg5x7yrIKbA3zaqIBodZCc
PQvuXM9hTeFVa+DnL9GG/cClVHJq0KqK95v1XUqaOzbM3KiW8PkYanSmE9beylva
9JeeDwN9Q+js4VNC90uEsUtWNga0Hu57aRw4ES9WSMuMy8xdx7hibfDCnyRwIINR
rNYtpMy72iaNE65nsRyy/Saw7WcfvBVpeCVEwJArHr/SAmdeTdmUIb5xRpaYegKO
1FsKLqJSVvOSh4eFFPofiCW+e3j1bZxtFWdcCCzCPnGlX1ySivQALoTBRVnn/ITh
3nIaf3TSlnoLnslo4LfFQw0LbhQE6xB9+eNsvzL3UcOxzaSNmDrIvFc8czUjEh4D
vmGxlaiHwX808ScvcWY0HcrwiqmzZLs4pTWc6FueQSlGVUubBM08EhQjmPNppfmE
qH9LzDdZlR4Wtt+QxPDgJyW2UsYWqaWENWjBSHYGqzQwZkyNpo90EBWSGquRnl5Q
3jEp1oK1ISn4SPUIFBy1Bn5BaJH5exbxSEWQaiFQ7+uvhOKuXiHL4+uyTO4m0qrJ
MDffczlqrJztswIDAQABoz8wPTAPBgNVHRMBAf8EBTADAQH/MB0GA1UdDgQWBBSC
wju8HeAD+x9KYGTlgKHSXsKmkTALBgNVHQ8EBAMCAQYwDQYJKoZIhvcNAQENBQAD
ggIBAOBazQYnqhgvDZzo4Ww6TLlBILQ4cEjhbj9gp8puTBeNhoqa4isgb79l4hFi
wLwiuD/mJp/GmS8L4Ba8RbFSZh+OHYj3Tl+54BhiwX6fCuVNfc/LGL771Ed5J9dG
g16BAfdj5v+MDpPMyRILwY0p7sX8N3UZ36bhsARVcyhRg7LNjc9yF/dy2dizEjab
TaY1+lGl0XiwGlXUIJcAODRGSjXLCXPkg0Ev8f5THksNtcdDpJOXmH1EJihbzfNP
HIh5DuWcEkv5kdyKEpmi3havLsRpLQXjOFcTMlD3IVW2zmERTj3Es88uOZiuFzE0
mavRwIT+lda/tgE6KqWwujXr148FYN+JiTShxqi26E5t9I+CVI3BNTp++aYre5Rt
FzijNEiqBH6fwUqNhAF7KU60p9Iy2wUbFRwSE1/eBz+AJk53NFlcb3tQiVPmu50d
Wd0/uZa1IH20vv3q8lINNKkFqM5CYJmaFPV+ZdM+JApbmaEbTxI4Iv2KLD9fMbyo
rL3tS/1Zg7zmCD2eEhPW2z3hgcWjyE43qx2Emn4kxp126gFR6xMdjNnwsrvhQy32
Mp+FWWiCHcVDbmccENmnXTx6VuSoOMo8LbN5+kutg9KAXL7i8zk9EvEZ4euA5R0U
gbEyQOazQ7LVGzHocQkh+ea89xSD8v+pQsaRBc1PvZOe0vIE
-----END CERTIFICATE-----
</ca>
<tls-crypt-v2>
-----BEGIN OpenVPN tls-crypt-v2 client key-----
YOUR-TLS-CRYPT-V2-CLIENT-KEY
-----END OpenVPN tls-crypt-v2 client key-----
</tls-crypt-v2>";

        public static string CreateConfigContent(string host, TransportProtocol protocol, UInt16[] ports, IPAddress dnsHost,
            IPAddress alternativeDnsHost, SplitTunnelMode splitTunnelMode, IEnumerable<(IPAddress Address, byte NetMaskLength)> splitTunnelRoutes, bool isNonVpnDnsBlocked)
        {
            var dynamicPart = new StringBuilder();
            // Writes one remote line per port, all for the same host, and an empty array writes
            // none. Example: host h with ports {443, 1194} gives "remote h 443" and "remote h
            // 1194".
            foreach (var port in ports)
            {
                dynamicPart.Append("remote ").Append(host).Append(" ").Append(port).AppendLine();
            }

            if (protocol == TransportProtocol.Udp)
            {
                dynamicPart.AppendLine("explicit-exit-notify");
            }

            if (dnsHost?.Equals(IPAddress.Any) == false)
            {
                dynamicPart.Append("dhcp-option DNS ").Append(dnsHost).AppendLine();
            }

            if (alternativeDnsHost?.Equals(IPAddress.Any) == false)
            {
                dynamicPart.Append("dhcp-option DNS ").Append(alternativeDnsHost).AppendLine();
            }

            if (splitTunnelRoutes.Any())
            {
                // Inclusive mode refuses pushed routes and the default-gateway redirect, so only
                // the route lines below use the tunnel.
                if (splitTunnelMode == SplitTunnelMode.Inclusive)
                {
                    dynamicPart.AppendLine("--pull-filter ignore redirect-gateway");
                    dynamicPart.AppendLine("route-nopull");
                }
                // Exclusive mode appends net_gateway so each listed network is routed through the
                // gateway in use before the tunnel, keeping it outside the VPN.
                var routeSuffix = splitTunnelMode == SplitTunnelMode.Exclusive? " net_gateway": string.Empty;
                foreach (var splitTunnelRoute in splitTunnelRoutes)
                {
                    dynamicPart.Append("route ").Append(splitTunnelRoute.Address).Append(" ").Append(NetMaskLengthToIp(splitTunnelRoute.NetMaskLength)).Append(routeSuffix).AppendLine();
                }
            }

            if (isNonVpnDnsBlocked)
            {
                dynamicPart.AppendLine("block-outside-dns");
            }

            return string.Format(ConfigStringFormat, Map(protocol), dynamicPart);
        }

        private static IPAddress NetMaskLengthToIp(byte netMaskLength)
        {
            return netMaskLength == 0? IPAddress.Any : new IPAddress((uint)IPAddress.HostToNetworkOrder(-1 << (32 - netMaskLength)));
        }

        private static string Map(TransportProtocol protocol)
        {
            switch (protocol)
            {
                case TransportProtocol.Udp:
                    return "udp";
                case TransportProtocol.Tcp:
                    return "tcp";
                default:
                    throw new ArgumentException("Unsupported protocol.");
            }
        }
    }
}
