/*
 * Keeps the list of gateways, fetched through the gateways API and refreshed through the
 * ExpiringDataRefresh base, and turns each list into a GatewaysChangedEvent. The event's lists are
 * filtered by the selected VPN protocol, and one of them is sorted by distance from the current
 * location when that is known. Location and protocol changes arrive as events. Offline location
 * changes and protocol changes re-publish the stored list without a new request. An online
 * location more than 500 km from the last used one expires the data instead. Logging out clears
 * the stored list.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.IpInsights;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Settings.Protocol;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.User.Events;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Gateways
{
    public class Gateways : ExpiringDataRefresh<List<Gateway>>, IGateways,
        IListen<UserRepositoryReadyEvent>,
        IListen<IpInsightsChangedOnlineEvent>,
        IListen<IpInsightsChangedOfflineEvent>,
        IListen<VpnProtocolSettingChangedEvent>
    {
        private readonly IB2BGatewaysApi _gatewaysApi;

        /// <summary>
        /// _geoCoordinate is the latest known location. _lastUsedGeoCoordinate is the location the
        /// last request or offline re-sort used, and the 500 km check measures from it.
        /// </summary>
        private Option<GeoCoordinate> _geoCoordinate;
        private Option<GeoCoordinate> _lastUsedGeoCoordinate;
        private List<Gateway> _gateways;
        private VpnProtocolSetting _selectedProtocol;

        public Gateways(IEvents events,
            ITimer timer,
            IUserSettingsAndCacheRepository userRepository,
            IB2BGatewaysApi gatewaysApi)
            : base(events, timer, userRepository)
        {
            _gatewaysApi = gatewaysApi;
        }

        public Task ForceRefresh(CancellationToken cancellationToken = default)
        {
            return LoadFromApi(cancellationToken);
        }

        /// <summary>
        /// Uses the stored list if LoadFromRepository succeeds. Otherwise it waits five seconds and
        /// calls the API only if no list has arrived meanwhile, for example through a refresh set
        /// off by a location event. Only a DomainException from that call is turned into an
        /// InitialGatewaysLoadFailedEvent; other exceptions pass through.
        /// </summary>
        public async Task Handle(UserRepositoryReadyEvent e)
        {
            if (await LoadFromRepository(e.IsLoginOnline))
            {
                return;
            }

            try
            {
                await Task.Delay(5000);

                if (_gateways == null)
                {
                    await LoadFromApi(default);
                }
            }
            catch (DomainException)
            {
                await Events.Publish(new InitialGatewaysLoadFailedEvent());
            }
        }

        public override async Task Handle(UserLoggedOutEvent e)
        {
            await base.Handle(e);

            // Clearing after the base handling stops the offline-location and protocol handlers
            // from re-publishing until new data is created.
            _gateways = null;
        }

        public Task Handle(IpInsightsChangedOnlineEvent e)
        {
            return SyncTask.Run(() =>
            {
                // An event without coordinates changes nothing, not even the stored location.
                if (!e.NewValue.Coordinates.HasValue)
                {
                    return;
                }

                // With no location used yet, any coordinate counts as a significant move, so the
                // first located event always expires the data.
                if (HaveMovedSignificantly(e.NewValue.Coordinates.Value))
                {
                    Handle(new ExpireDataCmd<List<Gateway>>());
                }

                _geoCoordinate = e.NewValue.Coordinates;
            });
        }

        public async Task Handle(IpInsightsChangedOfflineEvent e)
        {
            // Offline, the new location only re-sorts the stored list, and it becomes the
            // reference for the next 500 km check.
            _geoCoordinate = e.NewValue.Coordinates;

            if (_gateways != null)
            {
                _lastUsedGeoCoordinate = _geoCoordinate;
                await Events.Publish(CreateDataChangedEvent(_gateways));
            }
        }

        public async Task Handle(VpnProtocolSettingChangedEvent e)
        {
            _selectedProtocol = e.NewValue;

            if (_gateways != null)
            {
                await Events.Publish(CreateDataChangedEvent(_gateways));
            }
        }

        protected override async Task<Expiring<List<Gateway>>> Get(CancellationToken cancellationToken)
        {
            // The location is read once, so the request and _lastUsedGeoCoordinate refer to the
            // same value even if an event replaces _geoCoordinate during the await; without a
            // location the API is asked without one.
            var geoCoordinate = _geoCoordinate;

            var getGatewaysTask = geoCoordinate.HasValue
                ? _gatewaysApi.Get(geoCoordinate.Value, cancellationToken)
                : _gatewaysApi.Get(cancellationToken);

            var response = await getGatewaysTask;

            _lastUsedGeoCoordinate = geoCoordinate;

            return response;
        }

        protected override object CreateDataChangedEvent(List<Gateway> gateways)
        {
            // Stores the unfiltered list, so a later protocol change can filter it again from the
            // full set.
            _gateways = gateways;

            var gatewaysByProtocol = gateways.Where(ProtocolFilter).ToList();

            // A gateway is ranked by its nearest server. Servers without coordinates count as
            // double.MaxValue, so a gateway with no located servers, or with no servers at all,
            // sorts last. Without a location, the list falls back to name order.
            var sortedGateways = _geoCoordinate.HasValue
                ? gatewaysByProtocol.OrderBy(g =>
                    g.Servers.Select(s => !s.GeoCoordinate.HasValue
                        ? double.MaxValue
                        : s.GeoCoordinate.Value.GetDistanceTo(_geoCoordinate.Value)).DefaultIfEmpty(double.MaxValue).Min()).ToList()
                : gatewaysByProtocol.OrderBy(g => g.Name).ToList();

            // ToDictionary needs unique gateway Ids and throws ArgumentException on a duplicate.
            // The event receives the name-ordered list, the distance-ordered list and the Id
            // lookup, all built from the same filtered set.
            var gatewaysDictionary = new GatewaysDictionary(gatewaysByProtocol.ToDictionary(g => g.Id));
            return new GatewaysChangedEvent(gatewaysByProtocol.OrderBy(g => g.Name).ToList(), sortedGateways, gatewaysDictionary);
        }

        private bool HaveMovedSignificantly(GeoCoordinate newValue)
        {
            // GetDistanceTo returns metres, so 500000 is 500 km. A move of 600 km returns true and
            // one of 400 km returns false.
            return !_lastUsedGeoCoordinate.HasValue || _lastUsedGeoCoordinate.Value.GetDistanceTo(newValue) > 500000;
        }

        private bool ProtocolFilter(Gateway gateway)
        {
            // Automatic keeps every gateway. Any other setting keeps gateways with at least one
            // server of the matching technology, so a gateway with no servers is dropped.
            return _selectedProtocol == VpnProtocolSetting.Automatic || gateway.Servers.Any(s => s.Technology == _selectedProtocol.ToVpnTechnology());
        }
    }
}
