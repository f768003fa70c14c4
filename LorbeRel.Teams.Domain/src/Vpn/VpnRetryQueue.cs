/*
 * Chooses which server of a gateway to try next and describes the current attempt as a
 * VpnStateGatewayInfo. Each MoveNext asks the protocol chooser for the next protocol, takes the
 * best server of that protocol not yet in the per-protocol history, records it and increments the
 * attempt id; when a protocol's servers are all used its history is cleared. Current is rebuilt
 * from gateway, server and attempt id when either reference changes or the id moves. Reset must
 * precede MoveNext because it creates the history MoveNext writes to; Clear drops everything, so
 * Reset is needed again.
 */
using System.Collections.Generic;
using System.Linq;
using LorbeRel.Teams.Domain.Vpn.Models;
using LorbeRel.Teams.Domain.Api.Models;
using System.Net;
using LorbeRel.Teams.Domain.Gateways;

namespace LorbeRel.Teams.Domain.Vpn
{
    public class VpnRetryQueue : IUpdateGatewaySolutions
    {
        private readonly IBestServerPicker _serverRatingCalculator;
        private readonly IVpnProtocolChooser _vpnProtocolChooser;
        /// <summary>
        /// IPs already tried, keyed by protocol; created by Reset and set to null by Clear.
        /// </summary>
        private Dictionary<VpnTechnology, List<IPAddress>> _serversHistory;
        /// <summary>
        /// Neither Reset nor Clear sets it back, so attempt ids keep growing and a new Connect does
        /// not reuse the id of an earlier attempt.
        /// </summary>
        private int _connectionAttemptId;

        private Gateway _currentGateway;

        public VpnRetryQueue(IBestServerPicker serverRatingCalculator, IVpnProtocolChooser vpnProtocolChooser)
        {
            _serverRatingCalculator = serverRatingCalculator;
            _vpnProtocolChooser = vpnProtocolChooser;
        }

        private Gateway CurrentGateway
        {
            get => _currentGateway;
            set
            {
                // Reference comparison: a new Gateway instance with the same data still rebuilds
                // Current, while assigning the same instance does not.
                if (!ReferenceEquals(value, _currentGateway))
                {
                    _currentGateway = value;
                    UpdateCurrent();
                }
            }
        }

        private Server _currentServer;
        private Server CurrentServer
        {
            get => _currentServer;
            set
            {
                if (!ReferenceEquals(value, _currentServer))
                {
                    _currentServer = value;
                    UpdateCurrent();
                }
            }
        }

        public VpnStateGatewayInfo Current { get; private set; }

        /// <summary>
        /// Depends on the gateway only; a gateway with no server picked yet is not empty.
        /// </summary>
        public bool IsEmpty => CurrentGateway == null;

        public VpnRetryQueue Reset(Gateway gateway)
        {
            // CurrentServer is kept, so until MoveNext runs, Current pairs the new gateway with
            // the previously chosen server, if there was one.
            CurrentGateway = gateway;
            _serversHistory = new Dictionary<VpnTechnology, List<IPAddress>>();
            // The chooser receives each technology the gateway offers once.
            _vpnProtocolChooser.Reset(gateway.Servers.Select(s => s.Technology).Distinct());
            return this;
        }

        public VpnRetryQueue MoveNext()
        {
            var nextProtocolServers = GetRemainingNextProtocolServers();
            // The picker chooses only among untried servers of the next protocol; the history
            // entry indexed next exists because MoveToNextProtocol added it.
            var chosenServer = _serverRatingCalculator.GetBestServer(nextProtocolServers);

            _serversHistory[chosenServer.Technology].Add(chosenServer.Ip);
            _connectionAttemptId++;
            // The history and id are updated before Current is rebuilt, so it carries the new
            // _connectionAttemptId, also when the same server instance is chosen again and the
            // CurrentServer setter leaves Current as it was.
            CurrentServer = chosenServer;
            UpdateCurrent();

            return this;
        }

        public void RegenerateConnectionAttemptId()
        {
            // Same server, new id; Current is rebuilt here because no setter runs.
            _connectionAttemptId++;
            UpdateCurrent();
        }

        public void DislikeCurrent()
        {
            // A host name that does not parse as an IP is skipped and nothing is reported to the
            // picker.
            if (Current != null && Current.HostName.HasValue)
            {
                if (IPAddress.TryParse(Current.HostName.Value, out var ip))
                {
                    _serverRatingCalculator.DislikeIp(ip);
                }
            }
        }

        public void Clear()
        {
            CurrentGateway = null;
            CurrentServer = null;
            _serversHistory = null;
        }

        public IUpdateGatewaySolutions Handle(GatewaysChangedEvent e)
        {
            // Looks up the current gateway's id in the new list; a found instance replaces the old
            // one and refreshes Current with its details.
            CurrentGateway = e.GatewaysDictionary.GetById(CurrentGateway?.Id);

            if (CurrentGateway == null)
            {
                // With the gateway gone, server and history are dropped too, so IsEmpty becomes
                // true and Current null.
                Clear();
            }

            return this;
        }

        bool IUpdateGatewaySolutions.TryMoveIfCurrentDisappeared()
        {
            // True when a gateway is set but none of its servers has Current's IP and protocol,
            // including when Current is null; Reset then clears the history and MoveNext picks a
            // server under a new attempt id.
            if (CurrentGateway != null && !CurrentGateway.Servers.Any(s => Current != null && Current.HostName.HasValue && Current.HostName.Value == s.Ip.ToString() && Current.VpnProtocol == s.Technology))
            {
                Reset(CurrentGateway ?? throw new System.InvalidOperationException($"{nameof(VpnRetryQueue)}.{nameof(Reset)}() called without arguments, but there was no current {nameof(Gateway)}!"))
                    .MoveNext();
                return true;
            }

            return false;
        }

        private void UpdateCurrent()
        {
            // Current is null unless both a gateway and a server are set.
            Current = CurrentGateway != null && CurrentServer != null ? Map(CurrentGateway, CurrentServer) : null;
        }

        /// <summary>
        /// Example: protocol P has servers A and B and its history holds A and B, so none are left;
        /// the history is cleared and A and B are offered again.
        /// </summary>
        private List<Server> GetRemainingNextProtocolServers()
        {
            var nextProtocol = MoveToNextProtocol();

            var serversLeft = GetRemainingServers(nextProtocol);
            if (serversLeft.Any())
            {
                return serversLeft;
            }

            _serversHistory[nextProtocol].Clear();

            serversLeft = GetRemainingServers(nextProtocol);
            if (serversLeft.Any())
            {
                return serversLeft;
            }

            // The protocol has no servers at all. The chooser is restarted with the protocols the
            // gateway offers and the search recurses; with none offered, the chooser throws
            // NoValidServersException.
            _vpnProtocolChooser.Reset(CurrentGateway.Servers.Select(s => s.Technology).Distinct());
            return GetRemainingNextProtocolServers();
        }

        private List<Server> GetRemainingServers(VpnTechnology protocol)
        {
            // Servers are matched against the history by IPAddress equality, per protocol.
            return CurrentGateway.Servers.Where(s => s.Technology == protocol && !_serversHistory[protocol].Contains(s.Ip)).ToList();
        }

        private VpnTechnology MoveToNextProtocol()
        {
            var nextProtocol = _vpnProtocolChooser.MoveToNext().Current;
            if (!_serversHistory.ContainsKey(nextProtocol))
            {
                _serversHistory.Add(nextProtocol, new List<IPAddress>());
            }
            return nextProtocol;
        }

        /// <summary>
        /// The server IP is rendered as text, the form in which DislikeCurrent parses and
        /// TryMoveIfCurrentDisappeared compares HostName; the attempt id is read at call time.
        /// </summary>
        private VpnStateGatewayInfo Map(Gateway gateway, Server chosenServer) =>
            new VpnStateGatewayInfo(
                chosenServer.Ip.ToString(),
                gateway.Name,
                gateway.Id,
                gateway.Type,
                chosenServer.Technology,
                _connectionAttemptId
            );
    }
}
