/*
 * Event carrying the new MFA configuration list. The field is public and writable, and the list is
 * stored as given.
 */
using System.Collections.Generic;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Mfa
{
    public class MfaConfigurationChangedEvent
    {
        public List<MfaConfigurationItem> MfaConfigurationItems;

        public MfaConfigurationChangedEvent(List<MfaConfigurationItem> mfaConfigurationItems)
        {
            MfaConfigurationItems = mfaConfigurationItems;
        }
    }
}
