/*
 * Code-behind that only loads the XAML of the general settings view.
 */
using System.Windows.Controls;

namespace LorbeRel.Teams.Settings
{
    public partial class GeneralSettingsView : UserControl
    {
        public GeneralSettingsView()
        {
            InitializeComponent();
        }
    }
}
