/*
 * Specializes the shared third-party login view model for Okta, passing all four services straight
 * to the base class and fixing only the method type and the analytics event for a login attempt.
 */
using LorbeRel.Teams.Dialogs;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.User;

namespace LorbeRel.Teams.Authentication.LoginMethods.Okta
{
    public class OktaLoginViewModel : Base3rdPartyLoginViewModel
    {
        public OktaLoginViewModel(IEvents events, IUser user, IDialogs dialogs, ILog log)
            : base(events, user, dialogs, log)
        {
            // Do nothing
        }

        public override AuthenticationMethodType AuthenticationType => AuthenticationMethodType.Okta;

        /// <summary>
        /// Wraps the success flag in an Okta-specific attempt event.
        /// </summary>
        protected override AnalyticEventBase CreateLoginAttemptAnalyticsEvent(bool successful)
        {
            return new LoginWithOktaAttempt(successful);
        }
    }
}
