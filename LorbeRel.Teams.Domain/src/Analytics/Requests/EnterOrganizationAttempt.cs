/*
 * Onboarding event for an organization ID entry. The flag picks the successful or unsuccessful
 * label, and the Action is always EnterOrganizationID.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class EnterOrganizationAttempt : AnalyticEventBase
    {
        public EnterOrganizationAttempt(bool successful)
        {
            // True returns early, so only false falls through to the unsuccessful text.
            if (successful)
            {
                Label = "Enter organization ID successful";
                return;
            }

            Label = "Enter organization ID unsuccessful";
        }

        public override string Category => Analytics.Category.Onboarding;
        public override string Action => AppAction.EnterOrganizationID;
        public override string Label { get; }
    }
}
