/*
 * Abstract base for MFA screens built on the validation screen; subclasses supply a screen type
 * and an analytics event that is logged as a UI action each time the screen activates.
 */
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.General.Screens;

namespace LorbeRel.Teams.Mfa
{
    public abstract class B2BMfaScreen : B2BValidationScreen
    {
        public abstract MfaScreenType MfaScreenType { get; }

        protected abstract AnalyticEventBase ShowWindowAnalyticsEvent { get; }

        protected B2BMfaScreen(IEvents events, ILog log) : base(events, log)
        {
            
        }

        /// <summary>
        /// Back navigation is allowed by default; subclasses may override this to block it.
        /// </summary>
        public virtual bool CanGoBack => true;

        protected override void OnActivate()
        {
            base.OnActivate();
            Log.UiAction(ShowWindowAnalyticsEvent);
        }
    }
}
