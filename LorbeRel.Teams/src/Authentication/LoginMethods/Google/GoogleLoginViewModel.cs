/*
 * Google variant of the third-party login view model: it reports Google as its authentication type
 * and builds the Google-specific analytics event for a login attempt, while construction and
 * everything else come from Base3rdPartyLoginViewModel.
 */
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Dialogs;

namespace LorbeRel.Teams.Authentication.LoginMethods.Google
{
    public class GoogleLoginViewModel : Base3rdPartyLoginViewModel
    {
        public GoogleLoginViewModel(IEvents events, IUser user, IDialogs dialogs, ILog log) 
            : base(events, user, dialogs, log)
        {
        }

        public override AuthenticationMethodType AuthenticationType => AuthenticationMethodType.Google;

        /// <summary>
        /// Returns a new LoginWithGoogleAttempt on each call, carrying only whether the attempt
        /// succeeded.
        /// </summary>
        protected override AnalyticEventBase CreateLoginAttemptAnalyticsEvent(bool successful)
        {
            return new LoginWithGoogleAttempt(successful);
        }
    }
}
