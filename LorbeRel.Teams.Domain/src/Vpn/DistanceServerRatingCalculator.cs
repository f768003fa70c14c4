using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.IpInsights;

namespace LorbeRel.Teams.Domain.Vpn
{
    public class DistanceServerRatingCalculator : IBestServerPicker, IListen<IpInsightsChangedEvent>
    {
        private readonly Random _random = new Random();
        private IpInsight _ipInsight;
        private IPAddress _dislikedIp;

        public Server GetBestServer(List<Server> remainingServers)
        {
            // Min throws on an empty list.
            var closestDistance = remainingServers.Min(DistanceFromHere);
            var closest = remainingServers.Where(s => DistanceFromHere(s) == closestDistance).ToList();

            // The disliked address is dropped only when another equally close server remains.
            if(closest.Any(s => !s.Ip.Equals(_dislikedIp)))
            {
                closest.RemoveAll(s => s.Ip.Equals(_dislikedIp));
            }

            return closest[_random.Next(closest.Count)];
        }

        public void DislikeIp(IPAddress dislikedIp)
        {
            _dislikedIp = dislikedIp;
        }

        public Task Handle(IpInsightsChangedEvent e) => SyncTask.Run(() =>
        {
            _ipInsight = e.NewValue;
        });

        private int DistanceFromHere(Server s)
        {
            if(!s.GeoCoordinate.HasValue || !HaveOurCoordinates())
                return int.MaxValue;

            // GetDistanceTo gives metres, so dividing by 100,000 and truncating puts servers in
            // 100 km steps: 250 km and 299 km both give 2 and tie.
            return (int) ((_ipInsight.Coordinates.Value.GetDistanceTo(s.GeoCoordinate.Value) / 1000 / 100));
        }

        private bool HaveOurCoordinates() => _ipInsight != null && _ipInsight.Coordinates.HasValue;
    }
}
