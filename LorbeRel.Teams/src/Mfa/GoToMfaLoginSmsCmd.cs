namespace LorbeRel.Teams.Mfa
{
    /// <summary>
    /// Shows the SMS code screen of the sign-in, which sends the SMS when this command arrives.
    /// </summary>
    public class GoToMfaLoginSmsCmd : GoToMfaScreenCmd
    {
        public GoToMfaLoginSmsCmd() : base(MfaScreenType.LoginSms)
        {
        }
    }
}
