/*
 * A WPF user control whose whole content is declared in XAML markup.
 */
using System.Windows.Controls;
using LorbeRel.Teams.General.Screens;

namespace LorbeRel.Teams.Mfa.Enable
{
    public partial class EnableMfaSmsPhoneNumberView : UserControl
    {
        public EnableMfaSmsPhoneNumberView()
        {
            // Loads that markup into the control.
            InitializeComponent();
        }
    }
}
