/*
 * Base for screens that each handle exactly one authentication method, named by
 * AuthenticationType; SetConfig does nothing here, so subclasses override it only if they need the
 * organization id.
 */
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.General.Screens;

namespace LorbeRel.Teams.Authentication
{
    public abstract class B2BSingleAuthenticationTypeScreen : B2BValidationScreen
    {
        public abstract AuthenticationMethodType AuthenticationType { get; }

        protected B2BSingleAuthenticationTypeScreen(IEvents events, ILog log)
            : base(events, log)
        {
        }

        public virtual void SetConfig(string organizationId)
        {
        }

        /// <summary>
        /// Each subclass supplies its own way to begin its flow.
        /// </summary>
        public abstract void AutoStartFromLoginMethodSelect();
    }
}
