/*
 * Startup event with the App category, the AppStart action and no label. The version passed in
 * appears only in ToString, after the base text and a space.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class AppLaunched : AnalyticEventBase
    {
        private readonly string _version;

        public AppLaunched(string version)
        {
            _version = version;
        }

        public override string Category => Analytics.Category.App;
        public override string Action => AppAction.AppStart;
        public override string Label => null;

        public override string ToString()
        {
            return base.ToString() + " " + _version;
        }
    }
}
