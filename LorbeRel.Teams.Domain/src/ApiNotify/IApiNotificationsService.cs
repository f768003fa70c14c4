using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.ApiNotify
{
    /// <summary>
    /// Listens to the backend push channel and raises Disconnected when the link drops.
    /// </summary>
    public interface IApiNotificationsService
    {
        /// <param name="notificationTokens">API notification server credentials</param>
        /// <param name="clientId">This client ID for registering</param>
        Task StartListening(NotificationTokens notificationTokens, string clientId);

        Task Stop();

        event EventHandler<EventArgs> Disconnected;
    }
}
