namespace LorbeRel.Teams.Mfa
{
    /// <summary>
    /// Shows the two-factor screen of the given type in the login window.
    /// </summary>
    public class GoToMfaScreenCmd
    {
        public GoToMfaScreenCmd(MfaScreenType mfaScreenType)
        {
            MfaScreenType = mfaScreenType;
        }

        public MfaScreenType MfaScreenType { get; }
    }
}
