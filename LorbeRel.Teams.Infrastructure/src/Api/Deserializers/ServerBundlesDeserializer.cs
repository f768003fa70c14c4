/*
 * Turns a three-level server-bundle response into a flat list of gateways, keeping the response's
 * expiry time. A top-level bundle named "shared" is searched for inner "countries" bundles, and
 * any other top-level bundle is searched for inner "private" bundles. The "connection" bundles
 * inside those become gateways, each tagged Shared or Private. Each gateway gets one server per IP
 * of each known VPN technology, and gateways that end up with no servers are removed.
 */
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Log;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Infrastructure.Api.Deserializers
{
	/// <summary>
	/// Flattens the expiring server-bundle response into gateways, keeping the expiry from the
	/// response and dropping any gateway left with no usable servers.
	/// </summary>
	public class ServerBundlesDeserializer : IDeserializer<Expiring<List<Gateway>>>
	{
		private readonly IDeserializer<Expiring<List<ServersBundle>>> _baseDeserializer;

		public ServerBundlesDeserializer(ILog log)
		{
			_baseDeserializer = new ExpiringDataDeserializer<List<ServersBundle>>(log);
		}

		public async Task<Expiring<List<Gateway>>> Deserialize(HttpResponseMessage response)
		{
			var bundlesResponse = await _baseDeserializer.Deserialize(response);

			// Example: a gateway whose only technology maps to Unknown, or whose IPs all fail to
			// parse, has an empty Servers sequence and is removed by the Any check.
			return new Expiring<List<Gateway>>
			{
				ExpiresAt = bundlesResponse.ExpiresAt,
				Data = bundlesResponse.Data
					.SelectMany(b => b.Identifier == "shared" ? ParseShared(b.Bundles) : ParsePrivate(b.Bundles))
					.Where(g => g.Servers.Any())
					.ToList()
			};
		}

		/// <summary>
		/// Differs from ParseShared only in the inner identifier it keeps and the GatewayType it
		/// sets.
		/// </summary>
		private static IEnumerable<Gateway> ParsePrivate(IEnumerable<ServersBundle> bundles)
		{
			return bundles
				.Where(IsPrivate)
				.SelectMany(x => ParseWithConnections(x.Bundles))
				.Modify(x => x.Type = GatewayType.Private);
		}

		private static bool IsPrivate(ServersBundle b) => b.Identifier == "private";

		private static IEnumerable<Gateway> ParseShared(IEnumerable<ServersBundle> bundles)
		{
			return bundles
				.Where(IsShared)
				.SelectMany(x => ParseWithConnections(x.Bundles))
				.Modify(x => x.Type = GatewayType.Shared);
		}

		private static bool IsShared(ServersBundle b) => b.Identifier == "countries";

		/// <summary>
		/// The Where runs before the Select, so b.Id.Value is read only after IsValidGateway has
		/// checked that Id is not null. Null Technologies count as empty, which leaves a gateway
		/// with no servers.
		/// </summary>
		private static IEnumerable<Gateway> ParseWithConnections(IEnumerable<ServersBundle> bundles)
		{
			return bundles
				.Where(b => IsConnection(b) && IsValidGateway(b))
				.Select(b => new Gateway
				{
					Id = b.Id.Value,
					Identifier = b.Identifier,
					Name = b.Name,
					Servers = Map(b.Technologies ?? new Technology[0])
				});
		}

		private static bool IsConnection(ServersBundle b) => b.Type == "connection";

		private static bool IsValidGateway(ServersBundle b) => b.Id != null && !string.IsNullOrEmpty(b.Identifier) && !string.IsNullOrEmpty(b.Name);

		/// <summary>
		/// Pairs each technology with each of its IPs. The address is parsed twice: TryParse
		/// filters out bad entries first, so the later Parse does not throw.
		/// </summary>
		private static IEnumerable<Server> Map(IEnumerable<Technology> technologies)
		{
			return technologies
				.SelectMany(t => t.Ips, (t, s) => new {Technology = Map(t.Identifier), Server = s})
				.Where(x => x.Technology != VpnTechnology.Unknown && IPAddress.TryParse(x.Server.Address, out _))
				.Select(x => new Server
				{
					Technology = x.Technology,
					Ip = IPAddress.Parse(x.Server.Address),
					GeoCoordinate = Map(x.Server.Location)
				});
		}

		private static Option<GeoCoordinate> Map(Location location)
		{
			// A coordinate needs both latitude and longitude; if either is missing the server has
			// no location.
			if (location == null || !location.Longitude.HasValue || !location.Latitude.HasValue)
				return Option<GeoCoordinate>.None;

			return new GeoCoordinate(location.Latitude.Value, location.Longitude.Value);
		}

		private static VpnTechnology Map(VpnProtocol protocol)
		{
			switch (protocol)
			{
				case VpnProtocol.Ikev2Ipsec:
					return VpnTechnology.IkeV2;
				case VpnProtocol.OpenvpnUdp:
					return VpnTechnology.OpenUdp;
				case VpnProtocol.OpenvpnTcp:
					return VpnTechnology.OpenTcp;
				// Unmapped protocols become Unknown and are filtered out of the server list.
				default:
					return VpnTechnology.Unknown;
			}
		}
	}
}
