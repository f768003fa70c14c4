namespace LorbeRel.Teams.Browser
{
    /// <summary>
    /// Opens the help page in the default browser. Throws CouldntOpenBrowserException when no
    /// browser can be started.
    /// </summary>
    public interface IBrowser
    {
        void OpenHelp();
    }
}
