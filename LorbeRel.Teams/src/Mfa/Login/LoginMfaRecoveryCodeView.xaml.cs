/*
 * Code-behind that only loads the XAML of the recovery-code sign-in view.
 */
using System.Windows.Controls;

namespace LorbeRel.Teams.Mfa.Login
{
    public partial class LoginMfaRecoveryCodeView : UserControl
    {
        public LoginMfaRecoveryCodeView()
        {
            InitializeComponent();
        }
    }
}
