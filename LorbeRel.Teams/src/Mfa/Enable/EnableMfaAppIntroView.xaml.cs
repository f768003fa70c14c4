/*
 * Code-behind whose constructor only calls InitializeComponent, loading the content declared in
 * this view's XAML.
 */
using System.Windows.Controls;

namespace LorbeRel.Teams.Mfa.Enable
{
    public partial class EnableMfaAppIntroView : UserControl
    {
        public EnableMfaAppIntroView()
        {
            InitializeComponent();
        }
    }
}
