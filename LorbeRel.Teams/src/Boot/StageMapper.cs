using System;

namespace LorbeRel.Teams.Boot
{
    public static class StageMapper
    {
        /// <summary>
        /// A stage named like an Environment member, in any case, gives that member; any other
        /// value gives Default.
        /// </summary>
        public static Environment Map(string stage)
        {
            return Enum.TryParse(stage, true, out Environment environment) && Enum.IsDefined(typeof(Environment), environment)
                ? environment
                : Environment.Default;
        }

        /// <summary>
        /// The update channel of the environment: its name in lower case, e.g. "staging".
        /// </summary>
        public static string Map(Environment environment)
        {
            return environment.ToString().ToLowerInvariant();
        }
    }
}
