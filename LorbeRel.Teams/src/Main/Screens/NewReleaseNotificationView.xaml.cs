/*
 * Code-behind of the new release notification control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace LorbeRel.Teams.Main.Screens
{
    public partial class NewReleaseNotificationView : UserControl
    {
        public NewReleaseNotificationView()
        {
            InitializeComponent();
        }
    }
}
