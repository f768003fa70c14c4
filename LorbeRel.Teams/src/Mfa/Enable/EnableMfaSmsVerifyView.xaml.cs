/*
 * Code-behind whose constructor only loads the view's XAML markup.
 */
using LorbeRel.Teams.Styles;
using LorbeRel.Teams.Styles.Animations;

namespace LorbeRel.Teams.Mfa.Enable
{
    public partial class EnableMfaSmsVerifyView
    {
        public EnableMfaSmsVerifyView()
        {
            InitializeComponent();
        }
    }
}
