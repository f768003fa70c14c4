/*
 * Event with no label for showing onboarding, under the Onboarding category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowOnboardingScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Onboarding;
        public override string Action => AppAction.ShowOnboarding;
        public override string Label => null;
    }
}
