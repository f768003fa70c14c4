namespace LorbeRel.Teams.Mfa.Enable.Events
{
    /// <summary>
    /// The member has seen the recovery codes of the method just set up, which ends the setup.
    /// </summary>
    public class MfaRecoveryCodesKeptEvent
    {
    }
}
