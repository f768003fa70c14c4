/*
 * Event carrying an MFA type and the recovery codes for it; the constructor stores the list
 * reference as given, without copying it.
 */
using System.Collections.Generic;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Mfa.Enable.Events
{
    public class GotMfaRecoveryCodesEvent
    {
        public GotMfaRecoveryCodesEvent(MfaType mfaType,
            List<string> recoveryCodes)
        {
            MfaType = mfaType;
            RecoveryCodes = recoveryCodes;
        }

        public MfaType MfaType { get; }
        public List<string> RecoveryCodes { get; }
    }
}
