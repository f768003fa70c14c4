/*
 * Intent kinds passed to ILog.UiAction. Values are implicit, running from Navigation at 0 to
 * Unspecified at 23, so inserting or reordering members renumbers every value after it.
 */
namespace LorbeRel.Teams.Domain.Log
{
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
        Window,
        Button,
        Click,
        Close,
        CloseDialog,
        ContextMenu,
        LoginType,
        Menu,
        MenuUpdateCheck,
        Other,
        Reconnect,
        SendFeedback,
        Setting,
        Submit,
        Unspecified
    }
}
