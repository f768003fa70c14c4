namespace LorbeRel.Teams.Mfa
{
    /// <summary>
    /// Shows the first step of the two-factor setup, the choice of a method.
    /// </summary>
    public class GoToMfaSetupChooseMethodCmd : GoToMfaScreenCmd
    {
        public GoToMfaSetupChooseMethodCmd() : base(MfaScreenType.SetupChooseMethod)
        {
        }
    }
}
