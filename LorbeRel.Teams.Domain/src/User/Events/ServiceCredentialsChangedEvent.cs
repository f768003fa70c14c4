/*
 * Announces new service credentials, or an empty Option when they are cleared at logout, so
 * listeners must handle both cases.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.User.Events
{
    public class ServiceCredentialsChangedEvent
    {
        public ServiceCredentialsChangedEvent(Option<ServiceCredentials> serviceCredentials)
        {
            ServiceCredentials = serviceCredentials;
        }

        public Option<ServiceCredentials> ServiceCredentials { get; }
    }
}
