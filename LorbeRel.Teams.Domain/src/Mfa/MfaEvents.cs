/*
 * Two command messages: MustEnterMfaCmd carries the supported MFA configuration items, and
 * MustSetupMfaCmd carries no data.
 */
using System.Collections.Generic;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Mfa
{
    public class MustEnterMfaCmd
    {
        public MustEnterMfaCmd(IEnumerable<MfaConfigurationItem> supportedMfa)
        {
            SupportedMfaList = supportedMfa;
        }

        public IEnumerable<MfaConfigurationItem> SupportedMfaList { get; }
    }

    public class MustSetupMfaCmd
    { }
}
