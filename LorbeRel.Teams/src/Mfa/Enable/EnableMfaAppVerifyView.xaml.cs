/*
 * A WPF user control that keeps all of its layout in XAML, with no code logic.
 */
using System.Windows.Controls;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.General.Screens;

namespace LorbeRel.Teams.Mfa.Enable
{
    public partial class EnableMfaAppVerifyView : UserControl
    {
        public EnableMfaAppVerifyView()
        {
            // Creates the content declared in that XAML.
            InitializeComponent();
        }
    }
}
