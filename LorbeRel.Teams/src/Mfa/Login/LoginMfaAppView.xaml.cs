/*
 * Code-behind that only loads the XAML of the app-code sign-in view.
 */
using System.Windows.Controls;

namespace LorbeRel.Teams.Mfa.Login
{
    public partial class LoginMfaAppView : UserControl
    {
        public LoginMfaAppView()
        {
            InitializeComponent();
        }
    }
}
