/*
 * Code-behind that only loads the XAML of the SMS-code sign-in view.
 */
using System.Windows.Controls;

namespace LorbeRel.Teams.Mfa.Login
{
    public partial class LoginMfaSmsView : UserControl
    {
        public LoginMfaSmsView()
        {
            InitializeComponent();
        }
    }
}
