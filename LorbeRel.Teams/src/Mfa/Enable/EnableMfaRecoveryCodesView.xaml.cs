/*
 * Code-behind with no logic of its own: InitializeComponent builds the controls its XAML declares.
 */
using System.Windows.Controls;

namespace LorbeRel.Teams.Mfa.Enable
{
    public partial class EnableMfaRecoveryCodesView : UserControl
    {
        public EnableMfaRecoveryCodesView()
        {
            InitializeComponent();
        }
    }
}
