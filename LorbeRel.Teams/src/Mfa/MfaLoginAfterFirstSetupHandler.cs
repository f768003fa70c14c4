using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Authentication.Events;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Mfa;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Mfa.Enable.Events;
using LorbeRel.Teams.Shell;

namespace LorbeRel.Teams.Mfa
{
    /// <summary>
    /// Leads on once a setup's recovery codes are kept. A first setup, asked for by the sign-in
    /// (MustSetupMfaCmd), leaves no session: the member goes back to the sign-in they chose, and
    /// signing in again asks for a code of the new method (MustEnterMfaCmd). A setup started from
    /// the account settings goes back to them.
    /// </summary>
    public class MfaLoginAfterFirstSetupHandler :
        IListen<MustSetupMfaCmd>,
        IListen<UserLoggedInEvent>,
        IListen<MfaRecoveryCodesKeptEvent>
    {
        private readonly IEvents _events;
        private bool _isFirstSetup;

        public MfaLoginAfterFirstSetupHandler(IEvents events)
        {
            _events = events;
        }

        public Task Handle(MustSetupMfaCmd e) => SyncTask.Run(() => _isFirstSetup = true);

        public Task Handle(UserLoggedInEvent e) => SyncTask.Run(() => _isFirstSetup = false);

        public Task Handle(MfaRecoveryCodesKeptEvent e)
        {
            return _isFirstSetup
                ? _events.Publish(new GoToSelectedLoginFromMfaCmd(false))
                : _events.Publish(new GoToSettingsCmd());
        }
    }
}
