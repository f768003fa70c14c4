using System;
using System.Diagnostics;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Browser
{
    /// <summary>
    /// Opens the provider's sign-in page the domain asks for and the help page in the default
    /// browser.
    /// </summary>
    public class Browser : IBrowser, IListen<RedirectUserToLoginUrlEvent>
    {
        private readonly Uri _helpUrl;
        private readonly ILog _log;

        public Browser(Uri helpUrl, ILog log)
        {
            _helpUrl = helpUrl;
            _log = log;
        }

        /// <summary>
        /// A failure reaches the publisher, so the sign-in that asked for the page fails with it.
        /// </summary>
        public Task Handle(RedirectUserToLoginUrlEvent e) => SyncTask.Run(() => Open(e.Uri));

        public void OpenHelp()
        {
            Open(_helpUrl);
        }

        private void Open(Uri uri)
        {
            try
            {
                // The shell opens an http(s) address with the default browser.
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) {UseShellExecute = true});
            }
            catch (Exception e)
            {
                throw new CouldntOpenBrowserException(e, _log.Error);
            }
        }
    }
}
