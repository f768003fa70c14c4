using System.Windows.Controls;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Navigation;
using LorbeRel.Teams.Domain.Security;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.General.Screens;
using LorbeRel.Teams.Styles.Notifications.Events;

namespace LorbeRel.Teams.Mfa.Enable
{
    public partial class EnableMfaAppVerifyView : UserControl
    {
        public EnableMfaAppVerifyView()
        {
        }
    }
}
