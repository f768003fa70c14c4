using System.Windows.Controls;

namespace LorbeRel.Teams.Settings
{
    /// <summary>
    /// Interaction logic for AccountSettingsView.xaml
    /// </summary>
    public partial class AccountSettingsView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro convention wires the Logout button to a same-named view-model method.
        /// </summary>
        public AccountSettingsView()
        {
            InitializeComponent();
        }
    }
}
