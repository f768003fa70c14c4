/*
 * A WPF user control whose content lives wholly in its XAML.
 */
using System.Windows.Controls;
using LorbeRel.Teams.General.Screens;

namespace LorbeRel.Teams.Mfa.Enable
{
    public partial class ChooseMfaToEnableView : UserControl
    {
        public ChooseMfaToEnableView()
        {
            // Builds that XAML content into the control.
            InitializeComponent();
        }
    }
}
