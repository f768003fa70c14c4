/*
 * Produces the order in which VPN technologies are tried when connecting. Reset builds a list from
 * the protocol setting: a single technology when the setting is not Automatic, otherwise a
 * sequence based on success history. It then filters that list to what the gateway's servers
 * offer. MoveToNext steps through the list cyclically and Current reads the entry. Reset must run
 * before MoveToNext, and MoveToNext before Current. In Automatic mode a Connected state can add
 * the technology used to the per-network history, which shapes later lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Settings.Protocol;
using LorbeRel.Teams.Domain.Vpn.Events;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Vpn
{
    public class VpnProtocolChooser : IVpnProtocolChooser,
                                              IListen<VpnProtocolSettingChangedEvent>,
                                              IListen<VpnStateChangedEvent>
    {
        private readonly ILog _log;
        private readonly IVpnTechnologyHistory _successfulConnectionHistory;

        private VpnProtocolSetting _currentVpnProtocolSetting;
        private VpnTechnology[]? _preparedList;
        private int _index;
        private const VpnTechnology Ike = VpnTechnology.IkeV2;
        private const VpnTechnology Udp = VpnTechnology.OpenUdp;
        private const VpnTechnology Tcp = VpnTechnology.OpenTcp;
        /// <summary>
        /// Evaluates to three. The Connected handler compares the prepared list's distinct count
        /// against it to tell whether every technology was still on offer.
        /// </summary>
        private readonly int _countOfSupportedTechnologies = new[] { Ike, Udp, Tcp }.Length;
        private const int MaxHistorySize = 10;

        public VpnProtocolChooser(ILog log, IVpnTechnologyHistory successfulConnectionHistory)
        {
            _log = log;
            _successfulConnectionHistory = successfulConnectionHistory;
        }

        /// <summary>
        /// Prepares the try order for the current setting, keeping only the protocols the
        /// gateway's servers offer. The next MoveToNext points at its first entry.
        /// </summary>
        public IVpnProtocolChooser Reset(IEnumerable<VpnTechnology> availableServerVpnProtocols)
        {
            // Order and repeats from the setting list are kept; Where only drops entries the
            // servers lack. Example: a history containing Ike gives ten Ike, then Udp, then Tcp.
            // If the servers offer only Udp and Tcp, the prepared list is [Udp, Tcp].
            _preparedList = GetListForCurrentSetting().Where(availableServerVpnProtocols.Contains).ToArray();
            _index = -1;
            return this;
        }

        /// <summary>
        /// Wraps back to the start of the list. A list must already be prepared, or this throws;
        /// an empty one throws NoValidServersException.
        /// </summary>
        public IVpnProtocolChooser MoveToNext()
        {
            if (_preparedList!.Length == 0)
            {
                throw new NoValidServersException("No server of the gateway offers a protocol allowed by the current setting", _log.Error);
            }

            // Example: with [Udp, Tcp] and index -1 after Reset, successive calls give indexes 0,
            // 1 and then wrap back to 0.
            if (++_index >= _preparedList!.Length)
            {
                _index = 0;
            }

            return this;
        }

        public VpnTechnology Current => _preparedList![_index];

        public Task Handle(VpnProtocolSettingChangedEvent e)
        {
            return SyncTask.Run(() => { _currentVpnProtocolSetting = e.NewValue; });
        }

        public async Task Handle(VpnStateChangedEvent e)
        {
            // History is written only in Automatic mode and only when the prepared list still
            // holds all three technologies. A list narrowed by the servers' offerings therefore
            // leaves the history unchanged.
            if (e.State == VpnState.Connected
                && _currentVpnProtocolSetting == VpnProtocolSetting.Automatic
                && _preparedList is not null
                && _preparedList!.Distinct().Count() >= _countOfSupportedTechnologies)
            {
                // The ! expects a Connected event to carry gateway info. The protocol used is
                // appended with a cap of MaxHistorySize entries.
                await _successfulConnectionHistory.AddToHistory(e.VpnStateGatewayInfo!.Value.VpnProtocol, MaxHistorySize);
            }
        }

        private IEnumerable<VpnTechnology> GetListForCurrentSetting()
        {
            if (_currentVpnProtocolSetting != VpnProtocolSetting.Automatic)
            {
                return new[] { _currentVpnProtocolSetting.ToVpnTechnology() };
            }

            return GetListForCurrentNetwork();
        }

        private IEnumerable<VpnTechnology> GetListForCurrentNetwork()
        {
            // Any Ike entry in the history gives ten Ike attempts, then Udp, then Tcp.
            if (_successfulConnectionHistory.Technologies.Contains(Ike))
            {
                return Enumerable.Repeat(Ike, MaxHistorySize).Append(Udp).Append(Tcp);
            }

            // With fewer than five recorded successes, none of them Ike, the order is two Ike,
            // then Udp, then Tcp.
            if (_successfulConnectionHistory.Technologies.Count < 5)
            {
                return Enumerable.Repeat(Ike, 2).Append(Udp).Append(Tcp);
            }

            // At five or more successes with no Ike, an all-Udp history gives five Udp, two Tcp,
            // then Ike. An all-Tcp history mirrors this.
            if (_successfulConnectionHistory.Technologies.All(t => t == Udp))
            {
                return Enumerable.Repeat(Udp, 5).Concat(Enumerable.Repeat(Tcp, 2)).Append(Ike);
            }
            else if (_successfulConnectionHistory.Technologies.All(t => t == Tcp))
            {
                return Enumerable.Repeat(Tcp, 5).Concat(Enumerable.Repeat(Udp, 2)).Append(Ike);
            }
            else
            {
                // A mixed Udp/Tcp history alternates Udp, Tcp three times and ends with Ike, eight
                // entries in all.
                return Enumerable.Repeat(new[] { Udp, Tcp }, 3).SelectMany(p => p).Append(Ike);
            }
        }
    }
}
