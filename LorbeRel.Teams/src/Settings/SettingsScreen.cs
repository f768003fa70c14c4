/*
 * Settings screen adding nothing to B2BScreen beyond forwarding its events and log.
 */
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.General.Screens;

namespace LorbeRel.Teams.Settings
{
    public class SettingsScreen : B2BScreen
    {
        /// <summary>
        /// Protected, so only derived screens can create it.
        /// </summary>
        protected SettingsScreen(IEvents events, ILog log) : base(events, log)
        {
        }
    }
}
