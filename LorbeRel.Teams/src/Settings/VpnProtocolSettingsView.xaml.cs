/*
 * Code-behind that only loads the XAML of the VPN protocol settings view.
 */
using System.Windows.Controls;

namespace LorbeRel.Teams.Settings
{
    public partial class VpnProtocolSettingsView : UserControl
    {
        public VpnProtocolSettingsView()
        {
            InitializeComponent();
        }
    }
}
