/*
 * Code-behind of the general dialog window; it only loads the XAML.
 */
using LorbeRel.Teams.General.Screens;

namespace LorbeRel.Teams.Dialogs
{
    public partial class GeneralDialogView : B2BWindow
    {
        public GeneralDialogView()
        {
            InitializeComponent();
        }
    }
}
