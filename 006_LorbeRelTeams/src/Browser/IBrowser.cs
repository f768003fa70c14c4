using System;

namespace LorbeRel.Teams.Browser
{
    /// <summary>
    /// Opens pages in the default browser. Both methods throw CouldntOpenBrowserException when no
    /// browser can be started.
    /// </summary>
    public interface IBrowser
    {
        /// <summary>
        /// A relative uri is a page of the web site.
        /// </summary>
        void Open(Uri uri);

        void OpenHelp();
    }
}
