namespace LorbeRel.Teams.Domain.Log
{
    /// <summary>
    /// Kinds of UI action given to ILog.UiAction.
    /// </summary>
    public enum UiIntent
    {
        Navigation,
        SettingChange,
        Connect,
        Disconnect,
        DialogResult,
        AppShutdown,
        LoginAttempt,
        OrganizationEntered,
        OtherButton,
        Window
    }
}
