/*
 * Chooses one server from a candidate list, and records IP addresses the caller dislikes.
 */
using System.Collections.Generic;
using System.Net;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Vpn
{
    public interface IBestServerPicker
    {
        Server GetBestServer(List<Server> remainingServers);
        void DislikeIp(IPAddress dislikedIp);
    }
}
