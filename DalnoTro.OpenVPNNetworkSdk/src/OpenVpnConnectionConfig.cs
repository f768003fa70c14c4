using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;

namespace DalnoTro.OpenVPNNetworkSdk
{
    /// <summary>
    /// Represents connection configuration for OpenVPN.
    /// </summary>
    /// <typeparam name="T">Tag type.</typeparam>
    public class OpenVpnConnectionConfig<T> : IEquatable<OpenVpnConnectionConfig<T>> where T : class, IEquatable<T>
    {
        /// <summary>
        /// Constructs <see cref="OpenVpnConnectionConfig{T}"/>.
        /// </summary>
        /// <param name="username">OpenVPN username.</param>
        /// <param name="password">OpenVPN password.</param>
        /// <param name="hostName">OpenVPN domain name to connect to. Port numbers are not allowed in DNS names.</param>
        /// <param name="protocol">Protocol for OpenVPN tunnel.</param>
        /// <param name="tag">Optional tag you can pass which would be returned along with any events (order preserved).</param>
        /// <param name="dnsHost">Optional DNS address.</param>
        /// <param name="alternativeDnsHost">Optional alternative DNS address.</param>
        /// <param name="splitTunnelRoutes">Optional list of split tunnel routes.</param>
        /// <param name="splitTunnelMode">Split tunnel mode.</param>
        /// <param name="isNonVpnDnsBlocked">Flag indicating whether DNS access are allowed outside VPN or not.</param>
        public OpenVpnConnectionConfig(string username, string password, string hostName, TransportProtocol protocol, T tag = null,
            IPAddress dnsHost = null, IPAddress alternativeDnsHost = null, IEnumerable<(IPAddress, byte)> splitTunnelRoutes = null,
            SplitTunnelMode splitTunnelMode = SplitTunnelMode.Inclusive, bool isNonVpnDnsBlocked = true)
            : this(username, password, hostName, protocol, DefaultPortsForProtocol(protocol), tag, dnsHost, alternativeDnsHost, splitTunnelRoutes, splitTunnelMode, isNonVpnDnsBlocked) { }

        /// <summary>
        /// Constructs <see cref="OpenVpnConnectionConfig{T}"/>.
        /// </summary>
        /// <param name="username">OpenVPN username.</param>
        /// <param name="password">OpenVPN password.</param>
        /// <param name="hostName">OpenVPN domain name to connect to. Port numbers are not allowed in DNS names.</param>
        /// <param name="protocol">Protocol for OpenVPN tunnel.</param>
        /// <param name="ports">List of ports to try to connect to.</param>
        /// <param name="tag">Optional tag you can pass which would be returned along with any events (order preserved).</param>
        /// <param name="dnsHost">Optional DNS address.</param>
        /// <param name="alternativeDnsHost">Optional alternative DNS address.</param>
        /// <param name="splitTunnelRoutes">Optional list of split tunnel routes.</param>
        /// <param name="splitTunnelMode">Split tunnel mode.</param>
        /// <param name="isNonVpnDnsBlocked">Flag indicating whether DNS access are allowed outside VPN or not.</param>
        public OpenVpnConnectionConfig(string username, string password, string hostName, TransportProtocol protocol, ushort[] ports, T tag = null,
            IPAddress dnsHost = null, IPAddress alternativeDnsHost = null, IEnumerable<(IPAddress, byte)> splitTunnelRoutes = null,
            SplitTunnelMode splitTunnelMode = SplitTunnelMode.Inclusive, bool isNonVpnDnsBlocked = true)
        {
            // Null checks come first so that the injection checks below always see non-null
            // strings, even though ValidateAgainstInjection also tolerates null.
            Username = username ?? throw new ArgumentNullException(nameof(username));
            Password = password ?? throw new ArgumentNullException(nameof(password));
            HostName = hostName ?? throw new ArgumentNullException(nameof(hostName));

            // Any control character is rejected, such as a newline, tab or NUL. The values are
            // later handed to the OpenVPN process, where a line break could start a new directive.
            // Example: "user\nremote x" throws ArgumentException.
            ValidateAgainstInjection(hostName, nameof(hostName));
            ValidateAgainstInjection(username, nameof(username));
            ValidateAgainstInjection(password, nameof(password));

            // An empty array is rejected as well as null, so Ports.First() in GetHashCode can
            // always rely on at least one element.
            if (ports == null || ports.Length == 0)
                throw new ArgumentException("No ports where passed.", nameof(ports));
            // The caller's array is stored as given, so later changes made by the caller to that
            // array show up in Ports.
            Ports = ports;

            Protocol = protocol;
            Tag = tag;

            DnsHost = dnsHost ?? IPAddress.Any;
            AlternativeDnsHost = alternativeDnsHost ?? IPAddress.Any;
            // A null route list becomes an empty sequence, so SequenceEqual and Count() in
            // equality and hashing never see null.
            SplitTunnelRoutes = splitTunnelRoutes ?? Array.Empty<(IPAddress, byte)>();
            SplitTunnelMode = splitTunnelMode;
            IsNonVpnDnsBlocked = isNonVpnDnsBlocked;
        }

        /// <summary>
        /// Tag to match the configuration with the events.
        /// </summary>
        public T Tag { get; set; }

        /// <summary>
        /// Username used to login to OpenVPN servers.
        /// </summary>
        public string Username { get; }

        /// <summary>
        /// Password used to login to OpenVPN servers.
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Transport protocol for VPN.
        /// </summary>
        public TransportProtocol Protocol { get; }

        /// <summary>
        /// Ports to try to connect.
        /// </summary>
        public ushort[] Ports { get; }

        /// <summary>
        /// The host name of the VPN server.
        /// Using DNS as VPN server address may cause connection problems after system start.
        /// </summary>
        public string HostName { get; }

        /// <summary>
        /// Optional DNS address. By default it uses DNS servers provided by VPN locations.
        /// </summary>
        public IPAddress DnsHost { get; }

        /// <summary>
        /// Optional alternative DNS address. By default none are used.
        /// </summary>
        public IPAddress AlternativeDnsHost { get; }

        /// <summary>
        /// List of split tunnel routes. Format: IP address with subnet.
        /// </summary>
        public IEnumerable<(IPAddress, byte)> SplitTunnelRoutes { get; }

        /// <summary>
        /// Split tunnel mode.
        /// </summary>
        public SplitTunnelMode SplitTunnelMode { get; }

        /// <summary>
        /// Wether or not other than configured custom DNS servers should enable VPN (to block them).
        /// </summary>
        public bool IsNonVpnDnsBlocked { get; }

        /// <summary>
        /// Proper and complete implementation of equality.
        /// </summary>
        /// <param name="other">other <see cref="OpenVpnConnectionConfig{T}"/>.</param>
        /// <returns>true if configs are equal, false otherwise.</returns>
        public bool Equals(OpenVpnConnectionConfig<T> other) => other != null
                    && other.HostName == HostName
                    && other.Username == Username
                    && other.Password == Password
                    && other.Protocol == Protocol
                    && other.Ports.SequenceEqual(Ports)
                    && (Tag?.Equals(other.Tag) ?? other.Tag == null)
                    && other.DnsHost.Equals(DnsHost)
                    && other.AlternativeDnsHost.Equals(AlternativeDnsHost)
                    && other.SplitTunnelRoutes.SequenceEqual(SplitTunnelRoutes)
                    && other.SplitTunnelMode == SplitTunnelMode
                    && other.IsNonVpnDnsBlocked == IsNonVpnDnsBlocked;

        /// <summary>
        /// Gets hash code for the object.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode() =>
            (HostName.GetHashCode() ^ Username.GetHashCode() ^ Password.GetHashCode() ^ Protocol.GetHashCode() ^ Ports.First() ^ Tag?.GetHashCode())
            ?? 0
            ^ DnsHost.GetHashCode()
            ^ AlternativeDnsHost.GetHashCode()
            ^ SplitTunnelRoutes.Count()
            ^ SplitTunnelMode.GetHashCode();

        /// <summary>
        /// This is only used by the constructor overload without ports. UDP gets 1194 and TCP gets
        /// 8443; any other enum value throws before the config exists.
        /// </summary>
        private static ushort[] DefaultPortsForProtocol(TransportProtocol protocol)
        {
            switch (protocol)
            {
                case TransportProtocol.Udp:
                    return new ushort[] { 1194 };
                case TransportProtocol.Tcp:
                    return new ushort[] { 8443 };
                default:
                    throw new ArgumentException($"Not supported protocol: {protocol}.");
            }
        }

        /// <summary>
        /// This is an instance method but uses no instance state. Null input passes because of the
        /// ?. check.
        /// </summary>
        private void ValidateAgainstInjection(string param, string paramName)
        {
            if (param?.Any(char.IsControl) == true)
                throw new ArgumentException(paramName + " contains invalid characters.");
        }
    }
}
