/*
 * Minimal asynchronous VPN control: connect to a given gateway, or disconnect.
 */
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Vpn
{
    public interface IVpn
    {
        Task Connect(Gateway gateway);
        Task Disconnect();
    }
}
