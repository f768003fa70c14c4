/*
 * Lets the user pick an authenticator app or SMS for MFA: each choice publishes a navigation
 * command to that method's first setup screen. Handlers for the login and logout events keep
 * IsFromLogin current.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Mfa.Enable
{
    public class ChooseMfaToEnableViewModel : B2BMfaScreen, IListen<UserLoggedInEvent>, IListen<UserLoggedOutEvent>
    {
        public ChooseMfaToEnableViewModel(IEvents events,
                                          ILog log) : base(events, log)
        {
        }

        public override MfaScreenType         MfaScreenType           { get; }
        /// <summary>
        /// Built fresh on each read, so every show gets a new analytics event object.
        /// </summary>
        protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaMethodsSelectScreen();
        /// <summary>
        /// Starts false; a logout event sets it true and the next login event resets it.
        /// </summary>
        public             bool              IsFromLogin { get; private set; }

        public Task ChooseApp()
        {
            return Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupAppIntro));
        }

        public Task ChooseSms()
        {
            return Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupSmsPhoneNumber));
        }

        public Task Handle(UserLoggedInEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsFromLogin = false;
            });
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() => IsFromLogin = true);
        }
    }
}
