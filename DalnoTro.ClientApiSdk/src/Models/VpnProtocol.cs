/*
 * Lists VPN and proxy protocols with fixed integer codes from 0, and Unknown as -1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DalnoTro.ClientApiSdk.Models
{
    public enum VpnProtocol
    {
        Unknown = -1,
        Ikev2Ipsec = 0,
        OpenvpnTcp = 1,
        OpenvpnUdp = 2,
        Nordlynx = 3,
        ProxySsl = 4,
        ProxySslThreatblock = 5,
    }
}
