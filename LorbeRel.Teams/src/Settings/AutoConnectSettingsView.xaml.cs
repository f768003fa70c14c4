/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace LorbeRel.Teams.Settings
{
    /// <summary>
    /// Interaction logic for AutoConnectSettingsView.xaml
    /// </summary>
    public partial class AutoConnectSettingsView : UserControl
    {
        public AutoConnectSettingsView()
        {
            InitializeComponent();
        }
    }
}
