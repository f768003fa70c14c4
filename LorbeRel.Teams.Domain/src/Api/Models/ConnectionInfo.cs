/*
 * Describes one VPN connection by device identifier and name, protocol, server address and private
 * address. The constructor throws ArgumentNullException when the server IP option is empty or when
 * the private address, device name or identifier is null. It parses the server IP text, so a
 * malformed string throws from IPAddress.Parse.
 */
using System;
using System.Net;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public class ConnectionInfo
    {
        public ConnectionInfo(
            string deviceIdentifier,
            string deviceName,
            VpnTechnology protocol,
            Option<string> serverIp,
            IPAddress privateIp)
        {
            if (!serverIp.HasValue)
            {
                throw new ArgumentNullException(nameof(serverIp));
            }

            ServerIp = IPAddress.Parse(serverIp.Value);
            PrivateIp = privateIp ?? throw new ArgumentNullException(nameof(privateIp));
            Protocol = protocol;
            DeviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
            DeviceIdentifier = deviceIdentifier ?? throw new ArgumentNullException(nameof(deviceIdentifier));
        }

        public IPAddress ServerIp { get; }

        public IPAddress PrivateIp { get; }

        public VpnTechnology Protocol { get; }

        public string DeviceName { get; }

        public string DeviceIdentifier { get; }
    }
}
